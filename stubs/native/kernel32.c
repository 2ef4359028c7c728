/* Stand-in for the two Windows kernel32 functions that ProcessUtilities.RunApplication calls. There is no WOW64
   file-system redirection here; as on Windows, the state is kept per thread: disabling hands out the old state,
   reverting puts it back. RedirectionDisabled lets the tests read it. Built as libkernel32.so; the library's
   .dll.config maps kernel32.dll to it under Mono. */
static __thread long disabled;

int Wow64DisableWow64FsRedirection(void **oldValue)
{
  *oldValue = (void *)disabled;
  disabled = 1;
  return 1;
}

int Wow64RevertWow64FsRedirection(void *oldValue)
{
  disabled = (long)oldValue;
  return 1;
}

int RedirectionDisabled(void)
{
  return (int)disabled;
}
