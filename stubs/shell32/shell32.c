/* Stand-in for the Windows shell's shell32.dll: the functions that RecycleBinControl imports, built
   with gcc into libshell32.so. The bin is this machine's freedesktop Trash, $XDG_DATA_HOME/Trash
   (by default ~/.local/share/Trash): its files/ folder holds the items. Explorer is not rebuilt. */
#define _XOPEN_SOURCE 700
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* The shell's layout: packed to 1 byte in a 32-bit process (20 bytes), natural in a 64-bit one,
   where i64Size starts at 8 (24 bytes). gcc's natural layout gives the same on both. */
typedef struct
{
    int32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

#define E_INVALIDARG ((int)0x80070057)

typedef struct
{
    void *hwnd;
    uint32_t wFunc;
    const char *pFrom;
    const char *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const char *lpszProgressTitle;
} SHFILEOPSTRUCT;

#define FO_DELETE 3
#define FOF_ALLOWUNDO 0x40

/* Writes the path of the bin's folder sub ("files" or "info") into path. */
static void bin_folder(char *path, size_t size, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && *data != '\0')
        snprintf(path, size, "%s/Trash/%s", data, sub);
    else
        snprintf(path, size, "%s/.local/share/Trash/%s", getenv("HOME"), sub);
}

static int64_t item_count, total_size;

/* Counts each entry of files/ as an item, and adds up the bytes of every file beneath. */
static int add_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (ftw->level == 1)
        item_count++;
    if (type == FTW_F)
        total_size += st->st_size;
    return 0;
}

/* Counts the entries of files/ and the bytes of all files beneath them. The empty root path asks
   for all drives, which here is the one bin. A cbSize other than the layout's size is refused. */
int SHQueryRecycleBin(const char *root_path, SHQUERYRBINFO *info)
{
    if (info->cbSize != sizeof(SHQUERYRBINFO))
        return E_INVALIDARG;
    char files[4096];
    bin_folder(files, sizeof files, "files");
    item_count = 0;
    total_size = 0;
    nftw(files, add_entry, 16, FTW_PHYS);
    info->i64NumItems = item_count;
    info->i64Size = total_size;
    return 0;
}

static int remove_below(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (ftw->level > 0)
        remove(path);
    return 0;
}

/* Removes everything in files/ and info/. */
int SHEmptyRecycleBin(int hwnd, const char *root_path, int flags)
{
    char folder[4096];
    bin_folder(folder, sizeof folder, "files");
    nftw(folder, remove_below, 16, FTW_DEPTH | FTW_PHYS);
    bin_folder(folder, sizeof folder, "info");
    nftw(folder, remove_below, 16, FTW_DEPTH | FTW_PHYS);
    return 0;
}

/* Writes the request to standard error and answers as the shell does on success. */
int ShellExecute(int hwnd, const char *operation, const char *file, const char *parameters,
                 const char *directory, int show)
{
    fprintf(stderr, "ShellExecute: %s %s %s\n", operation, file, parameters);
    return 42;
}

/* FO_DELETE with FOF_ALLOWUNDO: moves each path of pFrom (NUL-separated, ending in two NULs) into
   files/, never over an item already there with the same name. Other operations are not done. */
int SHFileOperation(SHFILEOPSTRUCT *operation)
{
    if (operation->wFunc != FO_DELETE || (operation->fFlags & FOF_ALLOWUNDO) == 0)
        return 1;
    char files[4096], target[4096];
    bin_folder(files, sizeof files, "files");
    for (char *slash = strchr(files + 1, '/'); slash != NULL; slash = strchr(slash + 1, '/'))
    {
        *slash = '\0';
        mkdir(files, 0700);
        *slash = '/';
    }
    mkdir(files, 0700);
    int result = 0;
    for (const char *path = operation->pFrom; *path != '\0'; path += strlen(path) + 1)
    {
        const char *slash = strrchr(path, '/');
        const char *name = slash != NULL ? slash + 1 : path;
        struct stat st;
        snprintf(target, sizeof target, "%s/%s", files, name);
        for (int n = 2; lstat(target, &st) == 0; n++)
            snprintf(target, sizeof target, "%s/%s.%d", files, name, n);
        if (rename(path, target) != 0)
            result = 1;
    }
    return result;
}
