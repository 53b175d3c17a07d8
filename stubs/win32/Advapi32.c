/* Stands in for Windows' Advapi32.dll under Mono: RegDisablePredefinedCache, which has nothing to
 * turn off here, as Mono's registry is read from its files on every open. */
int RegDisablePredefinedCache(void)
{
    return 0;
}
