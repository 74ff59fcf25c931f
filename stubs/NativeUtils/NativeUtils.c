/* Stand-in for HP's NativeUtils.dll, whose ConvertFilesToPDF turns an LEDM printer's fax pages into
   one PDF. Built with gcc into libNativeUtils.so beside the assemblies. It joins the null-terminated
   list of TIFF page files (UTF-8 paths) into one PDF, named in UTF-16, by handing on to libtiff's
   tools: tiffcp joins the pages, tiff2pdf writes the PDF. Answers 0 when the PDF is written. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

static int run(char *const argv[])
{
	int status;
	pid_t pid = fork();
	if (pid < 0)
		return -1;
	if (pid == 0) {
		execvp(argv[0], argv);
		_exit(127);
	}
	if (waitpid(pid, &status, 0) < 0)
		return -1;
	return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

static char *utf16_to_utf8(const uint16_t *s)
{
	size_t n = 0, i;
	char *out, *p;
	while (s[n])
		n++;
	out = p = malloc(n * 4 + 1);
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) {
			*p++ = (char)c;
		} else if (c < 0x800) {
			*p++ = (char)(0xC0 | c >> 6);
			*p++ = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			*p++ = (char)(0xE0 | c >> 12);
			*p++ = (char)(0x80 | (c >> 6 & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		} else {
			*p++ = (char)(0xF0 | c >> 18);
			*p++ = (char)(0x80 | (c >> 12 & 0x3F));
			*p++ = (char)(0x80 | (c >> 6 & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*p = 0;
	return out;
}

unsigned int ConvertFilesToPDF(const char **convertPaths, const uint16_t *pdfFileName)
{
	size_t count = 0;
	unsigned int result;
	char *pdf, *tif;
	const char **argv;

	while (convertPaths && convertPaths[count])
		count++;
	if (count == 0 || pdfFileName == NULL)
		return 1;

	pdf = utf16_to_utf8(pdfFileName);
	tif = malloc(strlen(pdf) + 5);
	strcpy(tif, pdf);
	strcat(tif, ".tif");

	argv = calloc(count + 3, sizeof *argv);
	argv[0] = "tiffcp";
	memcpy(argv + 1, convertPaths, count * sizeof *argv);
	argv[count + 1] = tif;
	result = run((char *const *)argv) == 0 ? 0 : 2;
	if (result == 0) {
		char *pdfArgv[] = { "tiff2pdf", "-o", pdf, tif, NULL };
		if (run(pdfArgv) != 0)
			result = 3;
	}

	unlink(tif);
	free(argv);
	free(tif);
	free(pdf);
	return result;
}
