/*
 * Stand-in for the Windows print spooler (winspool.drv) on Linux, for Mono.
 * Not the real spooler: a printer is a folder under $WINSPOOL_DIR named after it,
 * and each document's raw bytes are written to a new file in that folder.
 * OpenPrinter fails for a printer whose folder does not exist.
 * Build: gcc -shared -fPIC -o libwinspool.drv.so winspool.c (put its folder on LD_LIBRARY_PATH).
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct
{
    char folder[4096];
    FILE *document;
} printer_t;

typedef struct
{
    const uint16_t *doc_name;
    const uint16_t *output_file;
    const uint16_t *data_type;
} doc_info_1_t;

static unsigned int s_job_id = 0;

/* Narrows a UTF-16 string to bytes; characters beyond ASCII become '_'. */
static void narrow(const uint16_t *wide, char *text, size_t size)
{
    size_t i = 0;
    for (; wide != NULL && wide[i] != 0 && i + 1 < size; i++)
        text[i] = wide[i] < 128 ? (char)wide[i] : '_';
    text[i] = 0;
}

int OpenPrinterW(const uint16_t *printer_name, printer_t **printer, void *defaults)
{
    char name[1024];
    struct stat info;
    const char *spool = getenv("WINSPOOL_DIR");
    printer_t *opened;

    (void)defaults;
    narrow(printer_name, name, sizeof name);
    if (spool == NULL || name[0] == 0 || strchr(name, '/') != NULL)
    {
        errno = EINVAL;
        return 0;
    }

    opened = calloc(1, sizeof *opened);
    snprintf(opened->folder, sizeof opened->folder, "%s/%s", spool, name);
    if (stat(opened->folder, &info) != 0 || !S_ISDIR(info.st_mode))
    {
        free(opened);
        errno = ENOENT;
        return 0;
    }
    *printer = opened;
    return 1;
}

unsigned int StartDocPrinterW(printer_t *printer, unsigned int level, const doc_info_1_t *doc_info)
{
    char path[4200];
    (void)level;
    (void)doc_info;
    if (printer == NULL || printer->document != NULL)
    {
        errno = EINVAL;
        return 0;
    }

    do
    {
        snprintf(path, sizeof path, "%s/job_%u.prn", printer->folder, ++s_job_id);
        printer->document = fopen(path, "wbx");
    } while (printer->document == NULL && errno == EEXIST);

    return printer->document != NULL ? s_job_id : 0;
}

int StartPagePrinter(printer_t *printer)
{
    return printer != NULL && printer->document != NULL;
}

int WritePrinter(printer_t *printer, const void *data, unsigned int count, unsigned int *written)
{
    if (printer == NULL || printer->document == NULL)
    {
        errno = EINVAL;
        return 0;
    }
    *written = (unsigned int)fwrite(data, 1, count, printer->document);
    return *written == count;
}

int EndPagePrinter(printer_t *printer)
{
    return printer != NULL && printer->document != NULL;
}

int EndDocPrinter(printer_t *printer)
{
    int closed;
    if (printer == NULL || printer->document == NULL)
    {
        errno = EINVAL;
        return 0;
    }
    closed = fclose(printer->document) == 0;
    printer->document = NULL;
    return closed;
}

int ClosePrinter(printer_t *printer)
{
    if (printer == NULL)
    {
        errno = EINVAL;
        return 0;
    }
    if (printer->document != NULL)
        fclose(printer->document);
    free(printer);
    return 1;
}
