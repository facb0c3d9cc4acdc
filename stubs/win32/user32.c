/* Stand-in for the Windows user32.dll calls that ScienceKit's DeviceNotification.cs makes through
   DllImport("user32.dll"): RegisterDeviceNotification and UnregisterDeviceNotification. Mono loads
   it as libuser32.so from beside the assemblies. No WM_DEVICECHANGE messages exist here, so a
   registration is only a handle that UnregisterDeviceNotification releases. */
#include <stdlib.h>

struct registration {
    void *recipient;
    unsigned int flags;
};

void *RegisterDeviceNotification(void *recipient, const void *filter, unsigned int flags)
{
    struct registration *r = malloc(sizeof *r);
    r->recipient = recipient;
    r->flags = flags;
    return r;
}

int UnregisterDeviceNotification(void *handle)
{
    free(handle);
    return 1;
}
