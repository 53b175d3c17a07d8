/* Stands in for Windows starting NetUse.exe as a process of its own. Mono names its own process
 * after the assembly it runs (NetUse) and every other process after its executable, so NetUse
 * started through this launcher, itself named NetUse, is found by Program.Main's one-instance
 * check under this file's path, as it is on Windows. Usage: NetUse path/to/NetUse.exe [args] */

/* Mono's own entry point, exported by libmono-2.0. */
int mono_main(int argc, char *argv[]);

int main(int argc, char *argv[])
{
    return mono_main(argc, argv);
}
