[$CHANNEL_GUID_COMMENT$]
#pragma once
#include "resource.h"
[$CHANNEL_BASECLASS_HEADER$]
[$CHANNEL_ADDITIONAL_HEADER$]
static const GUID [$CHANNEL_NAME_DEFINE$]_GUID = [$CHANNEL_GUID_STRUCT$];

#ifdef [$CHANNEL_EXPORTS$]
#define [$CHANNEL_NAME_DEFINE$]_API __declspec(dllexport)
#else
#define [$CHANNEL_NAME_DEFINE$]_API __declspec(dllimport)
#endif

// Property page of [$HUMAN_READABLE$]
class [$CHANNEL_NAME_DEFINE$]_API [$CHANNEL_NAME$]_Int : public [$CHANNEL_BASE_CLASS$]_Int
{
public:
	[$CHANNEL_NAME$]_Int();
};
