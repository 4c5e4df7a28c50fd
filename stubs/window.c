/* Stand-in for a windowed program (Edge, Chrome, CDViewer are copies of it, named after its file):
   records its start in $USER32_DESKTOP/started, brings its window to the front, stays open for 60 s at most. */
#include <libgen.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    const char *desktop = getenv("USER32_DESKTOP");
    char path[4096], temp[4096];
    FILE *f;

    snprintf(path, sizeof path, "%s/started", desktop);
    f = fopen(path, "a");
    fprintf(f, "%d\t%s", (int)getpid(), basename(argv[0]));
    for (int i = 1; i < argc; i++)
        fprintf(f, "\t%s", argv[i]);
    fprintf(f, "\n");
    fclose(f);

    snprintf(temp, sizeof temp, "%s/foreground.%d", desktop, (int)getpid());
    snprintf(path, sizeof path, "%s/foreground", desktop);
    f = fopen(temp, "w");
    fprintf(f, "%d\n", (int)getpid());
    fclose(f);
    rename(temp, path);

    sleep(60);
    return 0;
}
