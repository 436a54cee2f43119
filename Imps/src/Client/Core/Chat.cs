/*
 * Turns a line of chat text into a list of segments (plain strings, link objects and emoticon
 * images) and lays them out with GDI+, either on one clipped row or wrapped over several.
 * Assigning plane_text rebuilds the list: an optional leading user name and the message are each
 * run through EmoticonParser, and message text may also pass through LinkParser. The single-line
 * Draw overloads and MeasureText compute segment widths and cache a preferred size that is
 * recomputed only after the text changes, while the multi-line pair wrap on rows of EmoticonSize +
 * 2 pixels. Link hit testing uses rectangles that drawing stores on each link, so a draw must come
 * before the mouse tests. FuncLimitedSetting reports feature limits, one of them taken from the
 * server version in a SystemSetting assigned beforehand.
 */
using System;
using System.Collections.Generic;
using Imps.Utils;
using System.Drawing;
using Imps.Client;
using Imps.Client.Resource;
using Imps.Client.Core;

namespace Imps.Client.Core {
    /// <summary>
    /// Holds the source text, the parsed segment list and a cached size. The _toCalc flag ties them
    /// together by marking the cache stale whenever the text is reparsed, so the next Draw without
    /// an explicit mode measures while it draws.
    /// </summary>
    public class rich_string
    {
        /// <summary>
        /// Setting the name controls how plane_text splits off a leading prefix, and the current
        /// text is reparsed at once. For text "Ann: hi" and name "Ann", the segments become those
        /// of "Ann" followed by those of ": hi". There is no getter.
        /// </summary>
        public string UserName
        {
            set
            {
                _strUserName = value;
                string text = m_text;
                // Blanking m_text first defeats the equality check in the plane_text setter, which
                // would otherwise return early because the text is unchanged.
                m_text = "";
                plane_text = text;
            }
        }
        /// <summary>
        /// Width and height in pixels of every drawn emoticon. It is also the height of the one-row
        /// measuring box for text and the base of the multi-line row height, EmoticonSize + 2 = 18.
        /// </summary>
        public const int EmoticonSize = 16;
        private string m_text = string.Empty;
        private string _strUserName = "";
        /// <summary>
        /// Segments in display order. first holds a string, a rich_string_link or an AmigoImage,
        /// since every layout method throws on any other type; second starts as SizeF.Empty until a
        /// measuring pass assigns a size.
        /// </summary>
        private List<std.pair<Object, SizeF>> m_richtext = new List<std.pair<object, SizeF>>();
        /// <summary>
        /// Cached whole-line size: the sum of segment widths plus one pixel, with the height of the
        /// tallest segment. It is reset to empty on each text change.
        /// </summary>
        private SizeF _szPrefered = SizeF.Empty;
        /// <summary>
        /// True after a reparse. Draw overloads without an explicit mode pass it as calcMode and
        /// then clear it, and MeasureText clears it after measuring.
        /// </summary>
        private bool _toCalc = false;
        /// <summary>
        /// When true, message text is split by LinkParser during parsing, and drawing underlines
        /// rich_string_link segments and records their rectangles for the mouse tests.
        /// </summary>
        private bool _linkSupport = false;
        public rich_string()
        {
        }
        public rich_string(string strPlaneText)
        {
            this.plane_text = strPlaneText;
        }

        /// <summary>
        /// Link support is set before the text so that the single parse triggered by plane_text
        /// already splits out links.
        /// </summary>
        public rich_string(string strPlaneText, bool bSupportLink)
        {
            this._linkSupport = bSupportLink;
            this.plane_text = strPlaneText;
        }

        /// <summary>
        /// Empties only the segment list; m_text and the cached size are kept. Assigning the same
        /// text afterwards hits the early return in plane_text and does not rebuild the segments.
        /// </summary>
        public void clear()
        {
            this.m_richtext.Clear();
        }
        /// <summary>
        /// Reading returns the raw text. Writing rebuilds every segment: the user-name prefix is
        /// parsed for emoticons only, and the rest for emoticons and, if enabled, links.
        /// </summary>
        public string plane_text
        {
            get
            {
                return m_text;
            }
            set
            {
                if (m_text == value) return;
                // Clearing the size and raising _toCalc makes the next Draw or MeasureText
                // recompute widths for the new segments.
                _szPrefered = SizeF.Empty;
                _toCalc = true;
                m_text = value;
                m_richtext.Clear();

                String userInfo, msg;
                // The prefix is split only when a name is set and the text begins with it. For
                // name "Ann", "Ann says hi" yields userInfo "Ann" and msg " says hi", while "Hi
                // Ann" (IndexOf 3) leaves the whole text as msg.
                if (_strUserName.Length > 0 && m_text.IndexOf(_strUserName) == 0)
                {
                    userInfo = m_text.Substring(0, _strUserName.Length);
                    msg = m_text.Substring(_strUserName.Length);
                }
                else
                {
                    userInfo = "";
                    msg = m_text;
                }
                // The user-name part is never passed to LinkParser, so a URL inside it stays plain
                // text.
                List<Object> l = EmoticonParser.ParseString(null, userInfo);
                foreach (Object emoti in l)
                {
                    // Emoticon results are stored as their AmigoImage, the image type the layout
                    // methods draw; anything else is stored as the parser returned it.
                    if (emoti is Emoticon)
                        m_richtext.Insert(m_richtext.Count, new std.pair<Object, System.Drawing.SizeF>((emoti as Emoticon).AmigoImage, System.Drawing.SizeF.Empty));
                    else
                        m_richtext.Insert(m_richtext.Count, new std.pair<Object, System.Drawing.SizeF>(emoti, System.Drawing.SizeF.Empty));
                }
                {
                    // The message part gets the same emoticon pass, and its non-emoticon pieces
                    // may be split further into links.
                    List<Object> res = EmoticonParser.ParseString(null, msg);

                    foreach (Object str in res)
                    {
                        if (str is Emoticon)
                        {
                            m_richtext.Insert(m_richtext.Count, new std.pair<Object, System.Drawing.SizeF>((str as Emoticon).AmigoImage, System.Drawing.SizeF.Empty));
                        }
                        else
                        {
                            //LinkParser
                            if (support_link)
                            {
                                // With links enabled, each non-emoticon piece is replaced by
                                // LinkParser's pieces. The continue skips the plain insert below
                                // so the piece is not added twice.
                                List<Object> resLink = LinkParser.ParseString(str as String);
                                foreach (Object url in resLink)
                                {
                                    m_richtext.Insert(m_richtext.Count, new std.pair<Object, System.Drawing.SizeF>(url, System.Drawing.SizeF.Empty));
                                }
                                continue;
                            }
                            m_richtext.Insert(m_richtext.Count, new std.pair<Object, System.Drawing.SizeF>(str, System.Drawing.SizeF.Empty));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Changing the flag reparses the current text at once, using the same blanking step as
        /// UserName, so existing segments gain or lose link objects.
        /// </summary>
        public bool support_link
        {
            get
            {
                return this._linkSupport;
            }
            set
            {
                this._linkSupport = value;
                string text = m_text;
                m_text = "";
                plane_text = text;
            }
        }
        /// <summary>
        /// Returns the internal list itself, so changes made through it alter what this instance
        /// draws and measures.
        /// </summary>
        public List<std.pair<Object, SizeF>> rich_text
        {
            get
            {
                return m_richtext;
            }
        }

        /// <summary>
        /// Empty until a calc-mode Draw or MeasureText has run since the last text change.
        /// </summary>
        public SizeF PreferedSize
        {
            get
            {
                return _szPrefered;
            }
        }

        /// <summary>
        /// Width rounded up to whole pixels; for example, 52.3 becomes 53.
        /// </summary>
        public int PreferedWidth
        {
            get
            {
                return (int)Math.Ceiling(_szPrefered.Width);
            }
        }

        /// <summary>
        /// Draws with the default single-row format built in the full overload.
        /// </summary>
        public void Draw(Graphics g, Font font, Color foreColor, RectangleF rc)
        {
            this.Draw(g, font, foreColor, rc, null);
        }

        /// <summary>
        /// Measures during this draw only if the text changed since the last measurement, then
        /// clears the flag so later draws reuse the stored sizes. The x offset reached is
        /// discarded.
        /// </summary>
        public void Draw(Graphics g, Font font, Color foreColor, RectangleF rc, StringFormat fmt)
        {
            int o = 0;
            Draw(g, font, foreColor, rc, fmt, ref o, _toCalc);
            _toCalc = false;
        }

        /// <summary>
        /// Same as the overload above, but hands back through offset the pixel column where drawing
        /// stopped.
        /// </summary>
        public void Draw(Graphics g, Font font, Color foreColor, RectangleF rc, StringFormat fmt, ref int offset)
        {
            Draw(g, font, foreColor, rc, fmt, ref offset, _toCalc);
            _toCalc = false;
        }

        /// <summary>
        /// Lays segments left to right on one row, starting at rc.Left. Text is measured against
        /// the space left: a segment that fits is drawn whole, while one that does not is either
        /// replaced by a bold "..." or drawn trimmed, and the pass ends. Images need room for
        /// themselves plus a margin. In calcMode, reaching the right edge does not stop the loop by
        /// itself, and measured sizes keep adding to PreferedSize until a break. offset receives
        /// the final x, clamped to rc.Right and rounded up.
        /// </summary>
        public void Draw(Graphics g, Font font, Color foreColor, RectangleF rc, StringFormat fmt, ref int offset, bool calcMode)
        {
            // The bold font only draws and measures the "..." marker. The underlined font and the
            // two link brushes are for link text: white before a click and purple after.
            using(Font fontBold = new Font("Times New Roman", font.Size, font.Style | FontStyle.Bold)) {
                using(Font fontLink = new Font(font, font.Style | FontStyle.Underline)) {
                    using (System.Drawing.Brush fLinkBrush = new SolidBrush(Color.White)) {
                        using(System.Drawing.Brush fLinkClickedBrush = new SolidBrush(Color.Purple)) 
                        {
                            //绘制的局部区域右边界
                            float rcright = rc.Right;
                            // x keeps the unshifted top, used for image placement and link
                            // rectangles, while y may be nudged for text.
                            float x = rc.Top;
                            //竖向位置微调
                            float y = x ;
                            // Fonts strictly between 9 and 11 points, such as 10, move text down
                            // one pixel; sizes 9 and 11 are not moved.
                            if (font.Size > 9 && font.Size < 11)
                            {
                                y = y + 1;
                            }
                            float bottom = rc.Bottom;

                            // The start column is truncated to whole pixels; for example, 10.7
                            // becomes 10.
                            float left = (int)rc.Left;
                            bool drawable = true;
                            // Copy of the original area; its right edge bounds the final ellipsis.
                            RectangleF rcStr = rc;
                            // Default format: left aligned, vertically centered, no wrapping,
                            // ellipsis trimming.
                            if (fmt == null) {
                                fmt = new StringFormat() {
                                    Alignment = StringAlignment.Near,
                                    LineAlignment = StringAlignment.Center,
                                    FormatFlags = StringFormatFlags.NoWrap,
                                    Trimming = StringTrimming.EllipsisCharacter
                                };
                            }
                            // Width of the marker, used below to decide whether a trimmed segment
                            // still has enough room to be drawn.
                            SizeF sizeE = g.MeasureString("...", fontBold, int.MaxValue, fmt);
                            // Trailing spaces are counted so that a segment ending in a space
                            // advances left by its full width. The flag is added to the caller's
                            // StringFormat as well.
                            fmt.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                            // Set when a "..." marker must be drawn after the loop, starting at
                            // indexE.
                            bool appendE = false;
                            float indexE = rcright;

                            if (calcMode) {
                                // Calc mode restarts the cached size at zero before accumulating.
                                _szPrefered = Size.Empty;
                            }
                            using(System.Drawing.Brush brush = new SolidBrush(foreColor)) 
                            {
                                int max = this.rich_text.Count;
                                for (int i = 0; i < max; i++) 
                                {
                                    std.pair<Object, SizeF> curr = this.rich_text[i];
                                    float rightSegPos = rcright;
                                    //如果已经画不下了，则略过
                                    if (left >= rcright) {
                                        // In draw-only mode nothing further can show, so the loop
                                        // stops. In calc mode it continues but draws nothing more.
                                        if (!calcMode) {
                                            break;
                                        }
                                        else {
                                            drawable = false;
                                        }
                                    }

                                    SizeF szDraw = SizeF.Empty;
                                    // Links go through the same text path, using their URL as the
                                    // text.
                                    if (curr.first is String || curr.first is rich_string_link) {
                                        string str = string.Empty;
                                        if (curr.first is String) {
                                            str = (String)curr.first;
                                        }
                                        else {
                                            rich_string_link l=(rich_string_link)curr.first;
                                            str = (String)l.URL;
                                        }
                                        // The box is the remaining width by one emoticon height,
                                        // so chars reports how many characters fit on this row.
                                        SizeF boxSize = new SizeF(rcright - left, EmoticonSize);
                                        int chars, lines;
                                        szDraw = g.MeasureString(str, font, boxSize, fmt, out chars, out lines);
                                        if (chars >= str.Length) {
                                            if (calcMode) {
                                                // Calc mode pads each whole text segment by one
                                                // pixel, matching MeasureText.
                                                szDraw.Width += 1.0f;
                                            }
                                            //空间够用
                                            RectangleF rcStrInner;
                                            if (drawable) {
                                                //图片文字有可能要画一部分
                                                rcStrInner = RectangleF.FromLTRB(left, y, rcright, bottom);
                                                // Plain text, or any segment when link support is
                                                // off, uses the caller's font and color. Links use
                                                // the underlined font and get a hit rectangle
                                                // running from left across the measured width, and
                                                // from the unshifted top to bottom.
                                                if (!_linkSupport || !(curr.first is rich_string_link))
                                                {
                                                    g.DrawString(str, font, brush, rcStrInner, fmt);
                                                }
                                                else 
                                                {
                                                    //支持链接
                                                    if (curr.first is rich_string_link)
                                                    {
                                                        rich_string_link rsl = curr.first as rich_string_link;
                                                        rsl.PosRect = RectangleF.FromLTRB(left, x, left + szDraw.Width, bottom);
                                                    }
                                                    if (((rich_string_link)curr.first).Clicked)
                                                    {
                                                        g.DrawString(str, fontLink, fLinkClickedBrush, rcStrInner, fmt);
                                                    }
                                                    else 
                                                    {
                                                        g.DrawString(str, fontLink, fLinkBrush, rcStrInner, fmt);
                                                    }
                                                }
                                            }
                                            // Only text advances here; images advance after the
                                            // size bookkeeping below.
                                            left += szDraw.Width;
                                            //连续的文字且均为粗体 则需要额外的缩进  否则会出现叠？
                                            if (str.Length > 1 && font.Bold && i + 1 < max) {
                                                std.pair<Object, SizeF> next = this.rich_text[i + 1];
                                                if (next.first is AmigoImage) {
                                                    left += 3;
                                                }
                                            }
                                        }
                                        else {
                                            // The segment does not fit. If its clipped width is
                                            // under 28.8 pixels and it is neither the only nor the
                                            // last segment, it is dropped and "..." goes where it
                                            // would start. For example, 20 pixels left and a
                                            // clipped width of 18 puts "..." at the current left.
                                            if (szDraw.Width < 28.8 && max != 1 && i != (max - 1)) {
                                                indexE = left;
                                                appendE = true;
                                                drawable = false;
                                                break;
                                            }
                                            RectangleF rcStrInner = RectangleF.FromLTRB(left, y, rcright, bottom);
                                            // Only the marker is drawn when the remaining width is
                                            // no more than the marker width plus 5 pixels.
                                            if (rcStrInner.Width <= (sizeE.Width + 5.0f)) {
                                                indexE = left;
                                                appendE = true;
                                                drawable = false;
                                                break;
                                            }

                                            // Otherwise the segment is drawn into all the
                                            // remaining width and the format's trimming shortens
                                            // it. A link's hit rectangle is that whole remaining
                                            // area.
                                            if (!_linkSupport || !(curr.first is rich_string_link)) {
                                                g.DrawString(str, font, brush, rcStrInner, fmt);
                                            } else {
                                                //支持链接
                                                if (curr.first is rich_string_link)
                                                {
                                                    rich_string_link rsl = curr.first as rich_string_link;
                                                    rsl.PosRect = rcStrInner;
                                                }
                                                if (((rich_string_link)curr.first).Clicked)
                                                {
                                                    g.DrawString(str, fontLink, fLinkClickedBrush, rcStrInner, fmt);
                                                }
                                                else 
                                                {
                                                    g.DrawString(str, fontLink, fLinkBrush, rcStrInner, fmt);
                                                }
                                            }

                                            // Moving past the edge makes the final clamp set
                                            // offset to the right edge. The break ends the loop
                                            // even in calc mode, so later segments add nothing to
                                            // PreferedSize.
                                            left = rcright + 1;

                                            indexE = left;
                                            drawable = false;
                                            break;
                                        }
                                    }
                                    else if (curr.first is AmigoImage) 
                                    {
                                        //由于文字画的时候受当前光标缩进的影响
                                        //绘图的时候要删除部分的绘制在上面 因此有时需要缩进
                                        if (calcMode) {
                                            // Images count as 16 by 16 only when measuring;
                                            // otherwise szDraw stays empty.
                                            szDraw = new SizeF(EmoticonSize, EmoticonSize);
                                        }

                                        if (drawable) {
                                            // Two adjacent images are kept together. If there is
                                            // not room for both, as with left 90 and right 120
                                            // where 90 + 32 > 120, the marker is drawn at 90 in
                                            // place of the first image.
                                            if (i + 1 < max) {
                                                std.pair<Object, SizeF> next = this.rich_text[i + 1];
                                                //连续的图片连续绘制 考虑不能断开的情况
                                                if (next.first is AmigoImage && (left) + 2 * EmoticonSize > rightSegPos) {
                                                    appendE = true;
                                                    indexE = left;
                                                    drawable = false;
                                                    break;
                                                }
                                            }
                                            //考虑两张图片连续 宽度的重叠情况
                                            if ((left) + EmoticonSize + 12.8 <= rightSegPos || max == 1 || i == (max - 1)) {
                                                // The image is centered vertically, so a
                                                // 20-pixel-high area puts it 2 pixels below the top.
                                                g.DrawImage(((AmigoImage)curr.first).PreviewImage, (int)(left), (int)(x + (rc.Height - EmoticonSize) / 2), EmoticonSize, EmoticonSize);
                                            }
                                            else {
                                                appendE = true;
                                                indexE = left;
                                                drawable = false;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                        throw new Exception("Unsupport rich_string inner object");

                                    // Records the segment size in the pair, adds its width to the
                                    // total and keeps the tallest height.
                                    if (calcMode) {
                                        curr.second = szDraw;
                                        _szPrefered.Width += szDraw.Width;
                                        if (_szPrefered.Height < szDraw.Height) {
                                            _szPrefered.Height = szDraw.Height;
                                        }
                                    }

                                    //增量缩进
                                    if (curr.first is AmigoImage) {
                                        // Images advance even when not drawn, which keeps
                                        // calc-mode positions consistent past the edge.
                                        left += EmoticonSize;
                                    }
                                }

                                // The marker spans from indexE to the original right edge, raised
                                // 3 pixels, and forces the offset to the right edge.
                                if (appendE) {
                                    RectangleF rcStrInner = RectangleF.FromLTRB(indexE, x - 3, rcStr.Right, bottom);

                                    g.DrawString("...", fontBold, brush, rcStrInner, fmt);
                                    left = rcright + 1;
                                }
                            }
                            if (calcMode) {
                                // One final pixel of padding, as in MeasureText.
                                _szPrefered.Width += 1.0f;
                            }

                            // The returned offset never exceeds rc.Right and is rounded up to a
                            // whole pixel.
                            if (left > rcright) {
                                left = rcright;
                            }
                            offset = (int)Math.Ceiling(left);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Simpler one-row layout. It first measures the whole line afresh to learn whether it
        /// overflows rc. It then draws each text segment at its full measured width, letting the
        /// format clip it at the right edge, and draws an image only if all 16 pixels fit,
        /// otherwise a bold "..." in its place. Only String and AmigoImage segments are accepted; a
        /// rich_string_link reaches the exception.
        /// </summary>
        public void DrawEx(Graphics g, Font font, Color foreColor, RectangleF rc, StringFormat fmt, ref int offset, bool calcMode) {
            //绘制的局部区域右边界
            float rcright = rc.Right;
            float y = rc.Top;
            float bottom = rc.Bottom;

            float left = (int)rc.Left;
            bool drawable = true;
            if (fmt == null) {
                fmt = new StringFormat() {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    FormatFlags = StringFormatFlags.NoWrap,
                    Trimming = StringTrimming.EllipsisCharacter
                };
            }

            // Forcing the flag makes MeasureText recompute instead of returning the cache, and it
            // assigns each pair's size.
            _toCalc = true;
            SizeF szText = MeasureText(g, font);
            bool append = false;

            // Raised again so that a later Draw without an explicit mode measures once more.
            _toCalc = true;

            // Whether the whole measured line is wider than the area. It is consulted only when
            // the first segment is an image, to decide whether "..." follows that image.
            if (szText.Width > rc.Width) {
                append = true;
            }

            if (calcMode) {
                _szPrefered = Size.Empty;
            }
            using (Font fontBold = new Font("Times New Roman", font.Size, font.Style | FontStyle.Bold)) {
                using (Brush brush = new SolidBrush(foreColor)) {

                    SizeF sizeE = g.MeasureString("...", font);

                    int max = this.rich_text.Count;
                    for (int i = 0; i < max; i++) {
                        std.pair<Object, SizeF> curr = this.rich_text[i];
                        //如果已经画不下了，则略过
                        if (left >= rcright) {
                            if (!calcMode) {
                                break;
                            }
                            else {
                                drawable = false;
                            }
                        }

                        SizeF szDraw = SizeF.Empty;
                        if (curr.first is String) {
                            // Measured at unbounded width, so szDraw is the segment's full width
                            // even when the drawn part is clipped.
                            szDraw = g.MeasureString(curr.first as string, font, int.MaxValue, fmt);
                            if (drawable) {
                                RectangleF rcStrInner = RectangleF.FromLTRB(left, y, rcright, bottom);
                                g.DrawString(curr.first as string, font, brush, rcStrInner, fmt);
                            }
                        }
                        else if (curr.first is AmigoImage) {
                            if (calcMode) {
                                szDraw = new SizeF(EmoticonSize, EmoticonSize);
                            }
                            if (drawable) {
                                float rightSegPos = rcright;
                                //考虑两张图片连续 宽度的重叠情况
                                if (left + EmoticonSize <= rightSegPos) {
                                    g.DrawImage(((AmigoImage)curr.first).PreviewImage, (int)(left), (int)(y + (rc.Height - EmoticonSize) / 2), EmoticonSize, EmoticonSize);
                                    // When the line starts with an image and the whole line is too
                                    // wide, only the image and a marker right after it are drawn.
                                    if (i == 0) {
                                        if (append) {
                                            RectangleF rcStrInner = RectangleF.FromLTRB(left + EmoticonSize, y - 3, rcright, bottom);
                                            // The marker is drawn untrimmed. The change stays on
                                            // fmt, which may be the caller's object.
                                            fmt.Trimming = StringTrimming.None;
                                            g.DrawString("...", fontBold, brush, rcStrInner, fmt);

                                            drawable = false;
                                        }
                                    }
                                }
                                else {
                                    // An image without room is replaced by "..." starting 2 pixels
                                    // to the left and raised 3 pixels, and nothing further is
                                    // drawn.
                                    RectangleF rcStrInner = RectangleF.FromLTRB(left - 2, y - 3, rcright, bottom);

                                    g.DrawString("...", fontBold, brush, rcStrInner, fmt);

                                    drawable = false;
                                }

                            }
                        }
                        else
                            throw new Exception("Unsupport rich_string inner object");

                        if (calcMode) {
                            curr.second = szDraw;
                            _szPrefered.Width += szDraw.Width;
                            if (_szPrefered.Height < szDraw.Height) {
                                _szPrefered.Height = szDraw.Height;
                            }
                        }
                        // Advances by the width held in the pair's second, which the measuring
                        // passes assign, rather than by what was actually drawn.
                        left += curr.second.Width;
                    }
                }
            }
            if (calcMode) {
                _szPrefered.Width += 1.0f;
            }

            if (left > rcright) {
                left = rcright;
            }
            offset = (int)Math.Ceiling(left);
        }

        /// <summary>
        /// Wraps segments over rows of 18 pixels inside rc. Text segments are split at CRLF, and
        /// each piece draws as many characters as fit on the current row before continuing from
        /// rc.Left on the next. An image that does not fit moves to the next row. With maxLines
        /// &gt; 0, the last allowed row draws the rest of the text with ellipsis trimming, and the
        /// method returns once the row count reaches the limit.
        /// </summary>
        public void DrawMultiLineMode(Graphics g, Font font, Color foreColor, RectangleF rc, int maxLines) 
        {
            float left = rc.Left;
            float y = rc.Top;
            int lineSpace = EmoticonSize + 2;           

            using (Font fontLink = new Font(font, font.Style | FontStyle.Underline)) //链接字体
            {
                // Link text is blue here, unlike the white used by Draw; clicked links are purple
                // in both.
                using (System.Drawing.Brush fLinkBrush = new SolidBrush(Color.Blue))
                { //链接字体颜色
                    using(System.Drawing.Brush fLinkClickedBrush = new SolidBrush(Color.Purple)) //点击链接后字体颜色
                    {
                        using (StringFormat sfmt = new StringFormat())
                        {//绘制字符串的格式
                            using (Brush brush = new SolidBrush(foreColor))
                            {//普通字体颜色

                                // Top aligned, non-wrapping and cut at characters.
                                // HotkeyPrefix.None makes an ampersand draw as itself.
                                sfmt.Alignment = StringAlignment.Near;
                                sfmt.LineAlignment = StringAlignment.Near;
                                sfmt.FormatFlags = StringFormatFlags.NoWrap;
                                sfmt.Trimming = StringTrimming.Character;
                                sfmt.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;

                                // Zero-based index of the current row, compared against maxLines.
                                int lineCount = 0;

                                foreach (std.pair<Object, SizeF> curr in this.rich_text)
                                {
                                    if (curr.first is String || curr.first is rich_string_link)
                                    {
                                        string str = String.Empty;
                                        if (curr.first is String)
                                        {
                                            str = (String)curr.first;
                                        }
                                        else
                                        {
                                            rich_string_link l = (rich_string_link)curr.first;
                                            str = (String)l.URL;
                                        }

                                        bool appendEnter = false;
                                        // Split with RemoveEmptyEntries drops a trailing empty
                                        // piece, so a closing CRLF is remembered here to end the
                                        // row afterwards. For example, "ab\r\n" gives the piece
                                        // "ab" and then a row break. A segment of just "\r\n" has
                                        // length 2, sets nothing and yields no pieces.
                                        if (str.Length > 2 && str.Substring(str.Length - 2, 2) == "\r\n")
                                        {
                                            appendEnter = true;
                                        }

                                        string[] tempStr = { "\r\n" };
                                        // Blank lines vanish too: "a\r\n\r\nb" splits into "a" and
                                        // "b", one row each.
                                        string[] lines = str.Split(tempStr, StringSplitOptions.RemoveEmptyEntries);

                                        for (int linei = 0; linei <= lines.GetUpperBound(0); linei++)
                                        {
                                            str = lines[linei];
                                            SizeF szDraw;
                                            int chars, lines2;
                                            while (true)
                                            {
                                                // The box spans the room left on this row and one
                                                // row in height, so chars is the count that fits
                                                // here.
                                                SizeF boxSize = new SizeF(rc.Right - left, lineSpace);
                                                szDraw = g.MeasureString(str, font, boxSize, sfmt, out chars, out lines2);
                                                // If even the measured part is wider than the box,
                                                // nothing counts as fitting, so the whole piece
                                                // moves to a new row.
                                                if (szDraw.Width > boxSize.Width)
                                                {
                                                    chars = 0;
                                                }
                                                if (chars > 0)
                                                {
                                                    string txt = str.Substring(0, chars);
                                                    System.Drawing.Brush linkbrush = brush;
                                                    // A link's rectangle is taken from the drawn prefix.
                                                    // Each wrapped part overwrites it, so the rectangle
                                                    // that remains covers the last part drawn.
                                                    if (_linkSupport && curr.first is rich_string_link)
                                                    {
                                                        SizeF mySzDraw = g.MeasureString(txt, font);

                                                        rich_string_link rsl = curr.first as rich_string_link;
                                                        rsl.PosRect = RectangleF.FromLTRB(left, y, left + mySzDraw.Width, y + mySzDraw.Height);
                                                        if (((rich_string_link)curr.first).Clicked)
                                                        {
                                                            linkbrush = fLinkClickedBrush;
                                                        }
                                                        else
                                                        {
                                                            linkbrush = fLinkBrush;
                                                        }
                                                    }
                                                    // On the last allowed row, for example maxLines 2
                                                    // and lineCount 1, the whole remaining piece is
                                                    // drawn into the box with ellipsis trimming instead
                                                    // of only the part that fits.
                                                    if (maxLines > 0 && lineCount >= maxLines - 1)
                                                    {
                                                        sfmt.Trimming = StringTrimming.EllipsisCharacter;
                                                        g.DrawString(str, font, linkbrush, new RectangleF(left, y, boxSize.Width, boxSize.Height), sfmt);
                                                    }
                                                    else
                                                    {
                                                        sfmt.Trimming = StringTrimming.Character;
                                                        g.DrawString(txt, font, linkbrush, left, y, sfmt);
                                                    }
                                                }
                                                // When everything fit, the loop ends. Otherwise a
                                                // new row starts, the method stops at the line
                                                // limit, and only the characters not yet drawn are
                                                // kept.
                                                if (chars >= str.Length)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    lineCount++;
                                                    if (maxLines > 0 && lineCount >= maxLines)
                                                    {
                                                        return;
                                                    }
                                                    // If nothing fit, the piece is kept whole and
                                                    // retried from rc.Left on the next row.
                                                    if (chars > 0)
                                                    {
                                                        str = str.Substring(chars);
                                                    }
                                                    left = rc.Left;
                                                    y += lineSpace;
                                                }
                                            }
                                            // Advances by the width of the last part measured,
                                            // which is what ended up on the current row.
                                            left += szDraw.Width;

                                            string subMyStr = str.Substring(0, chars);
                                            subMyStr.ToLower();
                                            if (subMyStr.Length > 2 && subMyStr.Substring(subMyStr.Length - 2, 2) == "\\r\\n")
                                            {
                                                left = rc.Left;
                                                y += lineSpace;
                                            }
                                            // Every CRLF-separated piece except the last ends its
                                            // row, and the new row counts toward maxLines.
                                            if (linei != lines.GetUpperBound(0) && left != 0)
                                            {
                                                lineCount++;
                                                if (maxLines > 0 && lineCount >= maxLines)
                                                {
                                                    return;
                                                }
                                                left = rc.Left;
                                                y += lineSpace;
                                            }
                                        }

                                        // A trailing CRLF in the segment likewise starts a new
                                        // row.
                                        if (appendEnter && left != 0)
                                        {
                                            lineCount++;
                                            if (maxLines > 0 && lineCount >= maxLines)
                                            {
                                                return;
                                            }
                                            left = rc.Left;
                                            y += lineSpace;
                                        }
                                    }
                                    else if (curr.first is AmigoImage)
                                    {
                                        //如果已经画不下了，则转移到下一行
                                        if ((left) + EmoticonSize > rc.Right)
                                        {
                                            // Wrapping for an image counts as a new row and may
                                            // hit the line limit.
                                            lineCount++;
                                            if (maxLines > 0 && lineCount >= maxLines)
                                            {
                                                return;
                                            }
                                            left = rc.Left;
                                            y += lineSpace;
                                        }
                                        // Images sit at the row top, not vertically centered as in
                                        // Draw.
                                        g.DrawImage(((AmigoImage)curr.first).PreviewImage, (int)(left), (int)(y), EmoticonSize, EmoticonSize);
                                        left += EmoticonSize;
                                    }
                                    else
                                        throw new Exception("Unsupport rich_string inner object");
                                }
                            }
                        }
                    }
                }
            }
        }

        public SizeF MeasureMultiLineMode(Graphics g, Font font, int width, int maxLines, out int line)
        {
            float left = 0;
            int lineSpace = EmoticonSize + 2;
            SizeF ret = new SizeF(0, lineSpace);
            line = 0;
            if (string.IsNullOrEmpty(this.plane_text))
            {
                return ret;
            }
            // Non-empty text occupies at least one row.
            line++;

            using (StringFormat sfmt = new StringFormat())
            {
                sfmt.Alignment = StringAlignment.Near;
                sfmt.LineAlignment = StringAlignment.Near;
                sfmt.FormatFlags = StringFormatFlags.FitBlackBox|StringFormatFlags.LineLimit|StringFormatFlags.NoClip;
                sfmt.Trimming = StringTrimming.None;

                // These assignments replace the flags and trimming set just above, so measurement
                // uses the same non-wrapping, character-trimmed format as DrawMultiLineMode.
                sfmt.FormatFlags = StringFormatFlags.NoWrap;
                sfmt.Trimming = StringTrimming.Character;

                sfmt.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;

                foreach (std.pair<Object, SizeF> curr in this.rich_text)
                {
                    if (curr.first is String || curr.first is rich_string_link)
                    {
                        string str = String.Empty;
                        if (curr.first is String)
                        {
                            str = (String)curr.first;
                        }
                        else
                        {
                            rich_string_link l = (rich_string_link)curr.first;
                            str = (String)l.URL;
                        }
                        string[] tempStr = { "\r\n" };
                        string[] lines = str.Split(tempStr, StringSplitOptions.RemoveEmptyEntries);

                        for (int linei = 0; linei <= lines.GetUpperBound(0); linei++)
                        {
                            str = lines[linei];
                            SizeF szDraw;
                            while (true)
                            {
                                SizeF boxSize = new SizeF(width - left, lineSpace);
                                int chars, lines2;
                                szDraw = g.MeasureString(str, font, boxSize, sfmt, out chars, out lines2);
                                // A measured width beyond the box means nothing fits here, which
                                // forces a new row.
                                if (szDraw.Width > boxSize.Width)
                                {
                                    chars = 0;
                                }
                                if (chars >= str.Length)
                                {
                                    break;
                                }
                                else
                                {
                                    // Before wrapping, the width reached on this row updates the
                                    // widest-row result.
                                    if (ret.Width < left)
                                    {
                                        ret.Width = left;
                                    }
                                    // Height grows only while the row count is under maxLines, or
                                    // always when maxLines is zero or negative.
                                    if (maxLines <= 0 || line < maxLines)
                                    {
                                        ret.Height += lineSpace;
                                    }
                                    line++;

                                    if (chars > 0)
                                    {
                                        str = str.Substring(chars);
                                    }
                                    left = 0;
                                }
                            }

                            left += szDraw.Width;
                            // A CRLF between pieces ends the row and adds height without checking
                            // maxLines.
                            if (linei != lines.GetUpperBound(0) && left != 0)
                            {
                                if (ret.Width < left)
                                {
                                    ret.Width = left;
                                }
                                ret.Height += lineSpace;
                                left = 0;
                                line++;
                            }
                        }                        
                    }
                    else if (curr.first is AmigoImage)
                    {
                        //如果已经画不下了，则转移到下一行
                        if ((left) + EmoticonSize > width)
                        {
                            if (ret.Width < left)
                            {
                                ret.Width = left;
                            }
                            if (maxLines <= 0 || line < maxLines)
                            {
                                ret.Height += lineSpace;
                            }
                            line++;

                            left = 0;
                        }
                        left += EmoticonSize;
                    }
                    else
                        throw new Exception("Unsupport rich_string inner object");
                }
            }
            // The final, unfinished row also competes for the widest width.
            if (ret.Width < left)
            {
                ret.Width = left;
            }
            left = 0;
            return ret;
        }

        public SizeF MeasureText(Graphics g, Font font)
        {
            return MeasureText(g, font, null);
        }

        /// <summary>
        /// Returns the cached size unless the text changed since the last measurement. Otherwise
        /// each segment is measured at unbounded width: text and link URLs plus one pixel, images
        /// as 16 by 16. Each size is stored in its pair, the widths are summed with one more pixel,
        /// the tallest height is kept, and the stale flag is cleared. For example, a 12-pixel word
        /// and one image give 12 + 1 + 16 + 1 = 30. Unlike Draw, nothing stops at an overflow.
        /// </summary>
        public SizeF MeasureText(Graphics g, Font font, StringFormat fmt)
        {
            if (!_toCalc) {
                return _szPrefered;
            }
            
            if (fmt == null) {
                fmt = new StringFormat() {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    FormatFlags = StringFormatFlags.NoWrap,
                    Trimming = StringTrimming.EllipsisCharacter
                };
            }

            _szPrefered = Size.Empty;

            foreach (std.pair<Object, SizeF> curr in this.rich_text) {
                SizeF sz;
                if (curr.first is String || curr.first is rich_string_link) {
                    if (curr.first is String) {
                        // Unbounded width, so the full text width is measured even if it will
                        // later be clipped.
                        sz = g.MeasureString(curr.first as string, font, int.MaxValue, fmt);
                    }
                    else {
                        sz = g.MeasureString(((rich_string_link)curr.first).URL, font, int.MaxValue, fmt);
                    }
                    sz.Width += 1.0f;
                }
                else if (curr.first is AmigoImage) {
                    sz = new SizeF(EmoticonSize, EmoticonSize);
                }
                else
                    throw new Exception("Unsupport rich_string inner object");

                curr.second = sz;
                _szPrefered.Width += sz.Width;
                if (_szPrefered.Height < sz.Height) {
                    _szPrefered.Height = sz.Height;
                }
            }

            _szPrefered.Width += 1.0f;
            _toCalc = false;

            return _szPrefered;
        }

        #region 链接鼠标处理函数
        /// <summary>
        /// 是否有激活的链接
        /// </summary>
        /// <param name="pt">鼠标位置坐标</param>
        /// <returns>返回true 则需要重雄</returns>
        public bool UrlMouseTest(Point pt)
        {
            if (pt.IsEmpty)
            {
                return false;
            }
            int llMax = this.rich_text.Count;
            bool needRepaint = false;
            foreach (std.pair<Object, SizeF> curr in this.rich_text)
            {
                if (curr.first is rich_string_link)
                {
                    if (((rich_string_link)curr.first).MouseHover(pt))
                    {
                        needRepaint = true;
                    }
                }
            }
            return needRepaint;
        }
        /// <summary>
        /// 点击链接
        /// </summary>
        /// <param name="pt">鼠标位置坐标</param>
        /// <returns></returns>
        public string UrlMouseHitTest(Point pt)
        {
            if (pt.IsEmpty)
            {
                return string.Empty;
            }
            int llMax = this.rich_text.Count;
            foreach (std.pair<Object, SizeF> curr in this.rich_text)
            {
                if (curr.first is rich_string_link)
                {
                    if (((rich_string_link)curr.first).HitTest(pt))
                    {
                        ((rich_string_link)curr.first).Clicked = true;
                        return ((rich_string_link)curr.first).URL;
                    }
                }
            }
            return string.Empty;
        }
        #endregion
    }

    /// <summary>
    /// Static switches reporting whether features are limited. Three return fixed values; the SMS
    /// one compares the server version from the assigned SystemSetting with
    /// SendSMSOfLeavingLimitedVer.
    /// </summary>
    public static class FuncLimitedSetting {
        static private System.Version ScoreLimitedVer = new System.Version("2.4.0.1130");
        static private System.Version MobileEmailLimitedVer = new System.Version("2.4.1.1230");
        static private System.Version SSIEncryptLoginLimitedVer = new System.Version("2.4.0.1130");
        static private System.Version SendSMSOfLeavingLimitedVer = new System.Version("2.4.1.1230");
        /// <summary>
        /// Must be assigned through the internal setter before SmsSendOfLeavingLimited is read,
        /// since that getter dereferences it.
        /// </summary>
        static private SystemSetting _sysSetting = null;

        internal static SystemSetting SystemSetting {
            set { _sysSetting = value; }
        }

        public static  bool ScorFuncLimited {
            get {
                return false;
            }
        }

        public static  bool MobileEmailFuncLimited {
            get {

                return true;
            }
        }

        public static bool SSIEncryptLoginLimited {
            get {
                return false;
            }
        }

        public static  bool SmsSendOfLeavingLimited {
            get {
                if (_sysSetting.ServerUriSetting.ServerVersion != String.Empty) {
                    System.Version serverVer = new System.Version(_sysSetting.ServerUriSetting.ServerVersion);
                    if (serverVer >= SendSMSOfLeavingLimitedVer) {
                        return false;
                    }
                    else {
                        return true;
                    }
                }
                else {
                    return true;
                }
            }
        }
    }
}
