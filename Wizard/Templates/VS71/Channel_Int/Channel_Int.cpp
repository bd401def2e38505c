#include "stdafx.h"
#include "[$CHANNEL_NAME$]_Int.h"

[$CHANNEL_NAME$]_Int::[$CHANNEL_NAME$]_Int() : [$CHANNEL_BASE_CLASS$]_Int([$CHANNEL_BASEGUID_DEFINE$], IDD_PROPPAGE)
{
}
