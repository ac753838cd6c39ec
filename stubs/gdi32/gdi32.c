/*
 * Stand-in for Windows' gdi32.dll, which can't be had here: the two calls the drivers installer
 * makes, AddFontResourceA and RemoveFontResourceA, on Debian's fontconfig. A font file added is
 * made available to this process through fontconfig's application fonts.
 */
#include <fontconfig/fontconfig.h>
#include <stdlib.h>
#include <string.h>

/* The font files added and not yet taken back, once for each time they were added. */
static char **added;
static int added_count;

/* Returns the number of fonts the file adds, 0 for a file that is missing or not a font. */
int AddFontResourceA(const char *path)
{
	FcFontSet *fonts = FcFontSetCreate();
	int count = 0;
	char **grown;

	if (path != NULL && FcFileScan(fonts, NULL, NULL, NULL, (const FcChar8 *)path, FcTrue))
		count = fonts->nfont;
	FcFontSetDestroy(fonts);
	if (count == 0 || !FcConfigAppFontAddFile(NULL, (const FcChar8 *)path))
		return 0;
	grown = realloc(added, (added_count + 1) * sizeof *added);
	if (grown == NULL)
		return 0;
	added = grown;
	added[added_count++] = strdup(path);
	return count;
}

/* Takes back a file that was added and returns non-zero; 0 for one that was not added. */
int RemoveFontResourceA(const char *path)
{
	int i;

	for (i = 0; i < added_count; i++)
		if (path != NULL && strcmp(added[i], path) == 0)
			break;
	if (i == added_count)
		return 0;
	free(added[i]);
	added[i] = added[--added_count];
	/* fontconfig takes back application fonts only all at once: the others are added again. */
	FcConfigAppFontClear(NULL);
	for (i = 0; i < added_count; i++)
		FcConfigAppFontAddFile(NULL, (const FcChar8 *)added[i]);
	return 1;
}
