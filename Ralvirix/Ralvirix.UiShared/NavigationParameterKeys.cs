/*
 * String constants that name the keys for navigation parameters passed between views, so the
 * sender and the receiver spell each key the same way. Three keys carry Obsolete with the note "in
 * Environment", so any code that uses them gets a compiler warning.
 */
using System;



namespace Ralvirix.UiShared
{
  public class NavigationParameterKeys
  {
    public const string Model = "Model";
    public const string Order = "Order";

    [Obsolete("in Environment")]
    public const string Navigator = "Navigator";

    public const string NavigatorVM = "NavigatorVM";
    public const string EditProcess = "EditProcess";
    public const string PhysicalObject = "PhysicalObject";
    public const string ReferencePhysicalObject = "ReferencePhysicalObject";
    public const string CmdProcessor = "CmdProcessor";
    public const string Options = "Options";
    public const string Controls = "Controls";

    [Obsolete("in Environment")]
    public const string ViewportAccess = "ViewportAccess";

    [Obsolete("in Environment")]
    public const string Space = "Space";

    public const string Environment = "Environment";
  }
}
