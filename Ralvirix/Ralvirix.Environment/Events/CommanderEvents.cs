/*
 * Declares Prism pub/sub events used as application-wide messages. Most carry no payload;
 * BlockingOperation carries a progress value and TryQuit carries a TryQuitArgs.
 */
using System;
using HelixToolkit.SharpDX.Core.Model.Scene;
using HelixToolkit.Wpf.SharpDX;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace Ralvirix.Environment.Events;

public class TryStartPrintCreationOnCurrent : PubSubEvent { }
public class ObliterateConfidentialData : PubSubEvent { }
public class UnauthorizedAccess : PubSubEvent { }
public class Shutdown : PubSubEvent { }
public class BlockingOperation : PubSubEvent<at2.DotNet.ProgressUpdateValueBase> { }
public class Homesick : PubSubEvent{ }
public class TryQuitArgs
{
    /// <summary>
    /// Starts true. The field is public and mutable, so a handler that gets the args can set it to
    /// false.
    /// </summary>
    public bool Allow = true;
}
public class TryQuit : PubSubEvent<TryQuitArgs>{ }
