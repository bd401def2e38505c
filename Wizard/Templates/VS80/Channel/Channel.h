[$CHANNEL_GUID_COMMENT$]
#pragma once
[$CHANNEL_BASECLASS_HEADER$]
[$CHANNEL_ADDITIONAL_HEADER$]
static const GUID [$CHANNEL_NAME_DEFINE$]_GUID = [$CHANNEL_GUID_STRUCT$];

#ifdef [$CHANNEL_EXPORTS$]
#define [$CHANNEL_NAME_DEFINE$]_API __declspec(dllexport)
#else
#define [$CHANNEL_NAME_DEFINE$]_API __declspec(dllimport)
#endif

// [$HUMAN_READABLE$]
class [$CHANNEL_NAME_DEFINE$]_API [$CHANNEL_NAME$] : public [$CHANNEL_BASE_CLASS$]
{
public:
	[$CHANNEL_NAME$]();
};
