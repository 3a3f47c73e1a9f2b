/*
 * The title, modality and size of a window, which the control navigator reads when it wraps a
 * control in a new window.
 */
using System.Windows;

namespace Sage.PL.JPK_SF.Interfaces.DTO
{
    public class ShowWindowParams
    {
        public string Title { get; }
        public bool Modal { get; }
        public Size Size { get; }

        public ShowWindowParams(string title, bool modal, Size size)
        {
            Title = title;
            Modal = modal;
            Size = size;
        }
    }
}
