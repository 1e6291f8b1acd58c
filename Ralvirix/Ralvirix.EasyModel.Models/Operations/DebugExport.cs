/*
 * Accepts debug mesh exports and discards them, since Do is empty.
 */
namespace Ralvirix.EasyModel.Models.Operations
{
    using At2MeshDllWrapper;
    using At2MeshDllWrapper.CommonTypes;

    public static class DebugExport
    {
        public static void Do(MeshOutputEventArgs obj)
        {
        }
    }
}
