/* Stand-in for the two Windows kernel32 functions that ProcessUtilities.RunApplication calls. There is no WOW64
   file-system redirection here, so disabling it succeeds with nothing to restore. Built as libkernel32.so; the
   library's .dll.config maps kernel32.dll to it under Mono. */
int Wow64DisableWow64FsRedirection(void **oldValue)
{
  *oldValue = 0;
  return 1;
}

int Wow64RevertWow64FsRedirection(void *oldValue)
{
  (void)oldValue;
  return 1;
}
