using System.Runtime.InteropServices;

namespace DalmeNo
{
    /// <summary>
    /// Interfaz de eventos COM de SbTreeList: el host FoxPro recibe por ella NodeDoubleClicked y
    /// NodeKeyPressed.
    /// </summary>
    [ComVisible(true)]
    [Guid("bad5121b-0e29-422b-b453-26c6802b71ae")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITreeListEvents
    {
        [DispId(1)]
        void NodeDoubleClicked(string nodeId, string nodeNombre);

        [DispId(2)]
        void NodeKeyPressed(string nodeId, string nodeNombre);
    }
}
