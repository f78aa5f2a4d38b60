/*
 * Stand-in for the three functions of Windows' kernel32.dll that the command line
 * (SetConsoleCtrlHandler) and GenericDefaultEntryPoint (SetErrorMode,
 * SetUnhandledExceptionFilter) import. Mono finds it through the dllmap of the config file
 * beside each assembly that imports kernel32. Each function keeps its plain meaning.
 */
typedef void *handler_t;

static int error_mode = 0;
static handler_t exception_filter = 0;
static handler_t console_handler = 0;

/* Sets the process error mode and returns the previous one. */
int SetErrorMode(int mode)
{
    int previous = error_mode;
    error_mode = mode;
    return previous;
}

/* Records the top-level exception filter and returns the previous one. */
handler_t SetUnhandledExceptionFilter(handler_t filter)
{
    handler_t previous = exception_filter;
    exception_filter = filter;
    return previous;
}

/* Records (or, when add is false, forgets) the console control handler. */
int SetConsoleCtrlHandler(handler_t handler, int add)
{
    console_handler = add ? handler : 0;
    return 1;
}
