/* Stand-in for AudioLib.dll, the native library that drives the PC's sound card (a device), built by gcc
   as libAudioLib.so, the name under which Mono finds AudioLib.dll.
   The card's devices come from the text file named by the environment variable AUDIOLIB_DEVICES, one a line:
   "render NAME" for an output, "capture NAME" for an input. Its four input lines (0 Line In, 1 Mic,
   2 S/PDIF In, 3 CD) each have a level from 0 to 100, kept for the life of the process and starting at 50. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

enum { VolumeStep = 1, VolumeLevel = 2 };

static float levels[4] = { 50, 50, 50, 50 };

/* Copies the index-th device name of the kind asked for into name (at most size bytes);
   returns how many such devices the file holds, or -1 if the name does not fit. */
static int FindDevice(int bRender, int index, char *name, size_t size)
{
    const char *path = getenv("AUDIOLIB_DEVICES");
    const char *kind = bRender ? "render " : "capture ";
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[512];
    int count = 0;

    if (!file)
        return 0;
    while (fgets(line, sizeof line, file))
    {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, kind, strlen(kind)) != 0)
            continue;
        if (count++ == index && name)
        {
            if (strlen(line + strlen(kind)) >= size)
                count = -1;
            else
                strcpy(name, line + strlen(kind));
            break;
        }
    }
    fclose(file);
    return count;
}

int GetDeviceCount(int bRender)
{
    return FindDevice(bRender, -1, NULL, 0);
}

/* Writes the index-th name as UTF-16 into szBuffer, bufferLen characters in all; 0 on success. */
int GetDeviceName(int bRender, int index, uint16_t *szBuffer, int bufferLen)
{
    char name[512];
    size_t i;

    if (index < 0 || bufferLen < 1 || FindDevice(bRender, index, name, bufferLen < 512 ? bufferLen : 512) <= index)
        return 1;
    for (i = 0; i <= strlen(name); i++)
        szBuffer[i] = (unsigned char)name[i];
    return 0;
}

float ControlLine(int ControlType, int LineNumber, float ActionVal)
{
    float *level;

    if (LineNumber < 0 || LineNumber > 3)
        return -1;
    level = &levels[LineNumber];
    if (ControlType == VolumeLevel)
    {
        if (ActionVal > 100)
            return -1;
        if (ActionVal >= 0)
            *level = ActionVal;
        return *level;
    }
    if (ControlType == VolumeStep)
    {
        if (ActionVal == 1)
            *level = *level + 5 > 100 ? 100 : *level + 5;
        else if (ActionVal == 0)
            *level = *level - 5 < 0 ? 0 : *level - 5;
        else if (ActionVal != -1)
            return -1;
        return *level;
    }
    return -1;
}
