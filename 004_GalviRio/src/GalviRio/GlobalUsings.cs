// Classes of the suite (008's first-commit files and the ones both programs share), built in ObriTo.csproj.
global using DebounceDispatcher = ObriTo.DebounceDispatcher;
global using NonUIDebounceDispatcher = ObriTo.NonUIDebounceDispatcher;
global using SystemArch = ObriTo.Common.SystemArch;
global using VirtualDisplay = ObriTo.VirtualDisplay;
