/*
 * Stand-in for the printer's iomem driver library, which drives the printer itself: it only
 * serves the three functions that PrinterStatus calls. The printer's answer, as raw bytes, is
 * the file named by the environment variable IOMEM_ANSWER. Built into libiomem.so, which Mono
 * loads for DllImport("iomem.dll"). A C bool of the declarations is a 4-byte int here.
 */
#include <stdio.h>
#include <stdlib.h>

static FILE *OpenAnswer(void)
{
    const char *path = getenv("IOMEM_ANSWER");
    return path == NULL ? NULL : fopen(path, "rb");
}

/* A non-zero handle when the answer file can be read, 0 when it can't. */
int OpenPebble(const char *printerName)
{
    FILE *answer = OpenAnswer();
    if (answer == NULL)
        return 0;
    fclose(answer);
    return 1;
}

int ClosePebble(int printerHandle)
{
    return 1;
}

/* Copies at most answerSize bytes of the answer file into status and sets dataSize to that count. */
int ReadStatusEx(int printerHandle, unsigned char *status, int answerSize, int *dataSize, int timeout)
{
    FILE *answer = OpenAnswer();
    int failed;
    if (answer == NULL)
        return 0;
    *dataSize = (int)fread(status, 1, (size_t)answerSize, answer);
    failed = ferror(answer);
    fclose(answer);
    return !failed;
}
