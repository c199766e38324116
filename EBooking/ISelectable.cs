/*
 * Selectable item with a settable IsSelected flag, a title and the selected object.
 */
namespace EBooking
{
    public interface ISelectable
    {
        #region Public Properties

        bool IsSelected { get; set; }

        object SelectedObject { get; }

        string Title { get; }

        #endregion
    }
}
