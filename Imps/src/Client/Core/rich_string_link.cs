using System.Drawing;

namespace Imps.Client.Core
{
    /// <summary>
    /// A link inside a rich_string: its URL, where it was last drawn, and whether it was clicked
    /// or is under the mouse.
    /// </summary>
    public class rich_string_link
    {
        private string _url;
        private RectangleF _posRect = RectangleF.Empty;
        private bool _clicked;
        private bool _hover;

        public rich_string_link(string url)
        {
            _url = url;
        }

        public string URL
        {
            get { return _url; }
        }

        /// <summary>
        /// Where the link was drawn last; empty until drawn.
        /// </summary>
        public RectangleF PosRect
        {
            get { return _posRect; }
            set { _posRect = value; }
        }

        public bool Clicked
        {
            get { return _clicked; }
            set { _clicked = value; }
        }

        public bool HitTest(Point pt)
        {
            return _posRect.Contains(pt.X, pt.Y);
        }

        /// <summary>
        /// Notes whether the point is over the link; true when that changed (the link must be
        /// drawn again).
        /// </summary>
        public bool MouseHover(Point pt)
        {
            bool hover = HitTest(pt);
            if (hover == _hover)
            {
                return false;
            }
            _hover = hover;
            return true;
        }
    }
}
