/* Stand-in for kernel32's GetPrivateProfileString and WritePrivateProfileString, mapped for Mono by Syvidex.Core.dll.config. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

#define MAXLINES 4096
#define MAXLINE 1024

static int load(const char *file, char lines[][MAXLINE])
{
	FILE *f = fopen(file, "r");
	int n = 0;
	if (!f)
		return 0;
	while (n < MAXLINES && fgets(lines[n], MAXLINE, f)) {
		lines[n][strcspn(lines[n], "\r\n")] = 0;
		n++;
	}
	fclose(f);
	return n;
}

static char *trim(char *s)
{
	char *e;
	while (isspace((unsigned char)*s))
		s++;
	e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1]))
		*--e = 0;
	return s;
}

static int section(char *line, char *name)
{
	char copy[MAXLINE], *s = trim(strcpy(copy, line));
	size_t len = strlen(s);
	if (len < 2 || s[0] != '[' || s[len - 1] != ']')
		return 0;
	s[len - 1] = 0;
	if (name)
		strcpy(name, trim(s + 1));
	return 1;
}

static int key(char *line, char *name, char **value)
{
	char *eq = strchr(line, '=');
	if (!eq || section(line, NULL))
		return 0;
	strncpy(name, line, eq - line)[eq - line] = 0;
	strcpy(name, trim(name));
	*value = eq + 1;
	return 1;
}

static int find(char lines[][MAXLINE], int n, const char *sec, const char *k, int *end)
{
	char name[MAXLINE], *value;
	int i, in = 0, found = -1;
	*end = -1;
	for (i = 0; i < n; i++) {
		if (section(lines[i], name)) {
			if (in)
				break;
			if ((in = strcasecmp(name, sec) == 0))
				found = i;
		} else if (in && lines[i][0]) {
			*end = i;
			if (k && key(lines[i], name, &value) && strcasecmp(name, k) == 0)
				return i;
		}
	}
	if (found >= 0 && *end < 0)
		*end = found;
	return k ? -1 : found;
}

static int copy(char *buffer, int size, int used, const char *text, int list)
{
	int len = strlen(text);
	if (used + len + 1 > size)
		len = size - used - 1;
	if (len < 0)
		return used;
	memcpy(buffer + used, text, len);
	buffer[used + len] = 0;
	return used + len + list;
}

int GetPrivateProfileString(const char *sec, const char *k, const char *def, char *buffer, int size, const char *file)
{
	static char lines[MAXLINES][MAXLINE];
	char name[MAXLINE], *value;
	int n = load(file, lines), i, end, used = 0, in = 0;
	if (size <= 0)
		return 0;
	buffer[0] = 0;
	if (!sec || !k) {
		for (i = 0; i < n; i++) {
			if (section(lines[i], name)) {
				in = sec && strcasecmp(name, sec) == 0;
				if (!sec)
					used = copy(buffer, size, used, name, 1);
			} else if (in && key(lines[i], name, &value))
				used = copy(buffer, size, used, name, 1);
		}
		return used;
	}
	i = find(lines, n, sec, k, &end);
	return copy(buffer, size, 0, i >= 0 ? trim(strchr(lines[i], '=') + 1) : (def ? def : ""), 0);
}

int WritePrivateProfileString(const char *sec, const char *k, const char *value, const char *file)
{
	static char lines[MAXLINES][MAXLINE];
	int n = load(file, lines), i, end, at, remove = 0;
	FILE *f;
	if (!sec)
		return 1;
	at = find(lines, n, sec, k, &end);
	if (!k) {
		if (at >= 0)
			for (remove = 1; at + remove < n && !section(lines[at + remove], NULL); remove++)
				;
	} else if (!value)
		remove = at >= 0;
	else if (at >= 0)
		snprintf(lines[at], MAXLINE, "%s=%s", k, value);
	else {
		if (end < 0) {
			snprintf(lines[n], MAXLINE, "[%s]", sec);
			end = n++;
		}
		memmove(lines[end + 2], lines[end + 1], (size_t)(n - end - 1) * MAXLINE);
		snprintf(lines[end + 1], MAXLINE, "%s=%s", k, value);
		n++;
	}
	if (remove) {
		memmove(lines[at], lines[at + remove], (size_t)(n - at - remove) * MAXLINE);
		n -= remove;
	}
	if (!(f = fopen(file, "w")))
		return 0;
	for (i = 0; i < n; i++)
		fprintf(f, "%s\r\n", lines[i]);
	return fclose(f) == 0;
}
