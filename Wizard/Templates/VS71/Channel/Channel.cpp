#include "stdafx.h"
#include "[$CHANNEL_NAME$].h"

[$CHANNEL_NAME$]::[$CHANNEL_NAME$]() : [$CHANNEL_BASE_CLASS$]([$CHANNEL_BASEGUID_DEFINE$])
{
}
