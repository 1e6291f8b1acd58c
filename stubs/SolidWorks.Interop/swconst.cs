// Plain stand-in for the SolidWorks host's constants (swconst): the values the exporter and the stand-in use.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }

    public enum swBodyType_e { swSolidBody = 0, swSheetBody = 1 }

    public enum swDisplayStateOpts_e { swThisDisplayState = 1 }
}
