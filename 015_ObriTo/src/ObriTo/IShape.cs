global using ToastPopUP = ObriTo.ToastPopUp_New;
global using XShape = GalviRio.XShape;

namespace GalviRio
{
    /// <summary>
    /// A whiteboard shape drawn by dragging: made where the press starts, sized as the mouse moves.
    /// </summary>
    public interface IShape
    {
        void Create(System.Windows.Point e);

        void Update(System.Windows.Point e);
    }
}
