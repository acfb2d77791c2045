// Stand-in for the host editor's message data: online-mode (live debugging) values.
namespace EditorModule.Messages.OnlineMode;

public sealed class Breakpoint;

public sealed class OnlineVariable;
