/*
 * Declares a settable selection flag plus a read-only display name.
 */
namespace RaldeTro.Model
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
        string Name { get; }
    }
}
