/* Stand-in for the Windows shell's shell32.dll: the functions that RecycleBinControl imports, built
   with gcc into libshell32.so. The bin is this machine's freedesktop Trash, $XDG_DATA_HOME/Trash
   (by default ~/.local/share/Trash): its files/ folder holds the items. Explorer is not rebuilt. */
#define _XOPEN_SOURCE 700
#include <dirent.h>
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 1)
typedef struct
{
    int32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;
#pragma pack(pop)

/* Writes the path of the bin's folder sub ("files" or "info") into path. */
static void bin_folder(char *path, size_t size, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && *data != '\0')
        snprintf(path, size, "%s/Trash/%s", data, sub);
    else
        snprintf(path, size, "%s/.local/share/Trash/%s", getenv("HOME"), sub);
}

static int64_t total_size;

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (type == FTW_F)
        total_size += st->st_size;
    return 0;
}

/* Counts the entries of files/ and the bytes of all files beneath them. The empty root path asks
   for all drives, which here is the one bin. */
int SHQueryRecycleBin(const char *root_path, SHQUERYRBINFO *info)
{
    char files[4096];
    bin_folder(files, sizeof files, "files");
    info->i64NumItems = 0;
    DIR *dir = opendir(files);
    if (dir != NULL)
    {
        struct dirent *entry;
        while ((entry = readdir(dir)) != NULL)
            if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
                info->i64NumItems++;
        closedir(dir);
    }
    total_size = 0;
    nftw(files, add_size, 16, FTW_PHYS);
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
