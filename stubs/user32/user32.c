/*
 * Stand-in for Windows' user32 FindWindow, for running the add-in under Mono.
 * The Outlook stand-in program registers the handle of the window that stands for Outlook's main
 * window (class "rctrl_renwnd32") through SetOutlookMainWindow; FindWindow returns it for that
 * class, and for a caption, only when the caption matches the one registered.
 */
#include <stddef.h>
#include <string.h>
#include <stdint.h>

static void *ourMainWindow = NULL;
static char ourCaption[256] = "";

void SetOutlookMainWindow(void *handle, const char *caption)
{
    ourMainWindow = handle;
    ourCaption[0] = '\0';
    if (caption != NULL)
    {
        strncpy(ourCaption, caption, sizeof(ourCaption) - 1);
        ourCaption[sizeof(ourCaption) - 1] = '\0';
    }
}

void *FindWindow(const char *className, const char *windowName)
{
    if (className == NULL || strcmp(className, "rctrl_renwnd32") != 0)
        return NULL;
    if (windowName != NULL && strcmp(windowName, ourCaption) != 0)
        return NULL;
    return ourMainWindow;
}
