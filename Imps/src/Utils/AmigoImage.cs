/*
 * Plays a possibly animated image frame by frame, choosing the frame that matches the accumulated
 * playback time. ParseImage reads the frame count of the first frame dimension. When there is more
 * than one frame, it also reads a per-frame delay table from the image's first property item,
 * which GetFrameTime then reads. In speed-first mode every frame is copied into a Bitmap up front
 * and NextFrame picks one from _nodes. Otherwise NextFrame selects the frame on the source image
 * and copies it each time, disposing the previous copy. A cycle limit of zero plays forever; a
 * positive limit stops playback once that many passes have reached the last frame.
 */
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System;
using Imps.Client.Utils;

namespace Imps.Utils
{
    public class AmigoImage
    {
        protected Image _previewImg; // preview image
        protected Image _image; // for Zoom In Amigoimage inlarge a image can use _image to repaint the raw image
        protected Bitmap _currentImage;
        /// <summary>
        /// Per-frame copies. In speed-first mode _currentImage may be one of these, which is why
        /// ParseImage skips disposing that entry.
        /// </summary>
        protected ListCollection<Bitmap> _nodes;
        protected int _frameCount;
        /// <summary>
        /// Playback time accumulated in the current cycle; reset to zero when the last frame is
        /// reached or playback stops.
        /// </summary>
        protected int _timeSum;
        /// <summary>
        /// Bytes per frame in _time: the property value's length divided by the frame count.
        /// </summary>
        protected int _frameFrequency;
        protected Size _size;
        /// <summary>
        /// Raw delay table taken from the image's first property item.
        /// </summary>
        protected byte[] _time;
        /// <summary>
        /// Cycle limit given at construction; zero means no limit.
        /// </summary>
        protected int _cycleCount;
        protected int _currentCycleCount;
        protected bool _isSpeedFirst = false;
        /// <summary>
        /// Index of the frame last chosen by NextFrame.
        /// </summary>
        private int _CurrentIndex;

        #region property

        /// <summary>
        /// Read by ParseImage, so it must be set before an image is parsed; changing it afterwards
        /// does not rebuild or clear _nodes.
        /// </summary>
        public bool IsSpeedFirst
        {
            get { return _isSpeedFirst; }
            set { _isSpeedFirst = value; }
        }

        public Image Image
        {
            get { return _image; }
        }
        public Image PreviewImage
        {
            // Falls back to the full image when no preview was supplied.
            get { return _previewImg ?? _image; }
        }
        public Bitmap CurrentImage
        {
            get
            {
                return _currentImage;
            }
        }

        public int CycleCount
        {
            get { return _cycleCount; }
        }
        public bool CanPlay
        {
            get
            {
                // A single frame, or no parsed image, never plays.
                if (_frameCount <= 1)
                {
                    return false;
                }
                // Zero means loop forever; otherwise playback continues until the completed-cycle
                // count reaches the limit.
                if (_cycleCount == 0 || _currentCycleCount < _cycleCount)
                {
                    return true;
                }
                // Reading this property at the limit also clears _timeSum, so playback later
                // resumes from the first frame.
                if (_currentCycleCount >= _cycleCount)
                {
                    // stop played
                    _timeSum = 0;
                    return false;
                }
                return true;
            }
        }

        public void Start()
        {
            // Resets only the completed-cycle count; the time position is left where it is.
            _currentCycleCount = 0;
        }
        public void Stop()
        {
            // Rewinds to the start of the cycle without touching the cycle count.
            _timeSum = 0;
        }

        public int FrameCount
        {
            get { return _frameCount; }
        }

        public bool IsValidImage()
        {
            return _image != null;
        }

        public IntPtr Hbitmap
        {
            get
            {
                try
                {
                    // The caller owns the returned GDI bitmap handle; any failure, including a
                    // null CurrentImage, yields IntPtr.Zero.
                    return CurrentImage.GetHbitmap();
                }
                catch
                {
                    return IntPtr.Zero;
                }
            }
        }

        public bool IsAnimated
        {
            get
            {
                return this._frameCount > 1;
            }
        }

        public void FromFile(string FilePath)
        {
            try
            {
                // A missing file leaves _image unchanged, and ParseImage still runs on it; a load
                // exception clears _image and skips parsing.
                if (File.Exists(FilePath))
                {
                    _image = Image.FromFile(FilePath);
                }
            }
            catch
            {
                _image = null;
                return;
            }
            ParseImage(_image);
        }

        void ParseImage(Image image)
        {
            // Resets the counters and releases frames from a previous parse before reading the new
            // image.
            _currentCycleCount = 0;
            _frameCount = 0;
            for (int j = 0; j < _nodes.Count; j++)
            {
                // Skips the frame currently shown, since _currentImage may still reference it in
                // speed-first mode.
                if (_nodes[j] != _currentImage)
                {
                    _nodes[j].Dispose();
                }
            }
            _nodes.Clear();

            if (image == null)
            {
                return;
            }

            _size = image.Size;

            // Only the first frame dimension is used for counting and selecting frames.
            FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);

            _frameCount = image.GetFrameCount(dimension);
            if (_frameCount > 1)
            {
                // The first property item is read as the delay table. For example, 4 frames with a
                // 16-byte value give 4 bytes per frame, so frame i's entry starts at byte i*4.
                _frameFrequency = image.PropertyItems[0].Value.GetLength(0) / FrameCount;
                _time = image.PropertyItems[0].Value;
                if (IsSpeedFirst)
                {
                    for (int i = 0; i < _frameCount; i++)
                    {
                        // Each frame is made active on the source image and then copied, so the
                        // source is left on its last frame.
                        image.SelectActiveFrame(dimension, i);
                        Bitmap newImage = new Bitmap(image);
                        _nodes.Add(newImage);
                    }
                }
            }
        }

        #endregion property

        #region constructor

        /// <summary>
        /// Most overloads default to speed-first mode and an unlimited cycle count.
        /// </summary>
        public AmigoImage(Image image) : this(image, 0, true)
        { }

        public AmigoImage(Image image, bool bIsSpeedFirst) : this(image, 0, bIsSpeedFirst)
        { }

        public AmigoImage(Image image, int circles)
            : this(image, circles, null, true)
        { }
        public AmigoImage(Image image, int circles,
                    bool bIsSpeedFirst)
            : this(image, circles, null, bIsSpeedFirst)
        { }

        /// <summary>
        /// Leaves _isSpeedFirst at its false default, so frames are extracted on demand; Clone uses
        /// this overload.
        /// </summary>
        public AmigoImage(Image image,
            int circles, Image previewImage)
        {
            ClassInitCollection();


            _cycleCount = circles;
            _image = image;
            _previewImg = previewImage;
            if (image != null)
            {
                // Copies the source's active frame, so a non-playable image still has a current
                // frame to show.
                _currentImage = new Bitmap(image);
            }
            ParseImage(image);
        }
        public AmigoImage(Image image,
            int circles, Image previewImage,
            bool bIsSpeedFirst)
        {
            // Set before ParseImage runs, because ParseImage decides from it whether to pre-render
            // the frames.
            _isSpeedFirst = bIsSpeedFirst;
            ClassInitCollection();


            _cycleCount = circles;
            _image = image;
            _previewImg = previewImage;
            if (image != null)
            {
                _currentImage = new Bitmap(image);
            }
            ParseImage(image);
        }

        public AmigoImage()
        {
            ClassInitCollection();
        }

        public AmigoImage(bool bIsSpeedFirst)
        {
            _isSpeedFirst = bIsSpeedFirst;
            ClassInitCollection();
        }

        public AmigoImage(string FilePath)
        {
            ClassInitCollection();
            // ClassInitCollection must run first, since FromFile calls ParseImage, which iterates
            // _nodes.
            FromFile(FilePath);
        }
        public AmigoImage(string FilePath, bool bIsSpeedFirst)
        {
            _isSpeedFirst = bIsSpeedFirst;
            ClassInitCollection();
            FromFile(FilePath);
        }
        private void ClassInitCollection()
        {
            _nodes = new ListCollection<Bitmap>();
            _frameFrequency = 0;
        }


        /// <summary>
        /// The source and preview images are disposed only when asked, because they may be shared,
        /// for example with a Clone. The current frame and the cached frames are released
        /// regardless of the flags, and exceptions are logged and swallowed.
        /// </summary>
        public void Dispose(bool bDisposePreviewImg, bool bDisposeImg)
        {
            try
            {
                if (bDisposePreviewImg && _previewImg != null)
                {
                    _previewImg.Dispose();
                    _previewImg = null;
                }
                if (bDisposeImg && _image != null)
                {
                    _image.Dispose();
                    _image = null;
                }
                if (_currentImage != null)
                {
                    _currentImage.Dispose();
                    _currentImage = null;
                }
                for (int i = 0; i < _nodes.Count; i++)
                {
                    _nodes[i].Dispose();
                }
                _nodes.Clear();
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        #endregion constructor

        public int GetFrameTime(int frame)
        {
            // A single frame has no delay.
            if (FrameCount == 1)
            {
                return 0;
            }
            // Frame indexes above FrameCount yield -1.
            if (frame > FrameCount)
            {
                return -1;
            }
            // With 4 bytes per frame, frame 2 reads the Int32 at byte 8. A stored 8 gives 80,
            // while a stored 3 gives 30 and is replaced by 100 below.
            int time = BitConverter.ToInt32(_time, frame * _frameFrequency) * 10;
            if (time < 50)
            {
                //	由于归一化的时候可能是0（外国人设计，因为数组的index从0开始）
                //	所以这儿容错一下，0也设为100（10fps）
                return 100;
            }
            return time;
        }

        public Size Size
        {
            get
            {
                return _size;
            }
        }

        public int Height
        {
            get
            {
                return _size.Height;
            }
        }

        public int Width
        {
            get
            {
                return _size.Width;
            }
        }

        public int CurrentIndex
        {
            get { return this._CurrentIndex; }
        }

        virtual public Image NextFrame(int interval)
        {
            // The value -1 tells the overload below to use and keep the internal time total rather
            // than a caller-supplied one.
            int t = -1;
            return NextFrame(interval, ref t);
        }


        virtual public Image NextFrame(int interval,
                                        ref int elapsedTime)
        {
            // When playback is over or impossible, the frame last shown is returned unchanged.
            if (!CanPlay || (_currentCycleCount >= _cycleCount && _cycleCount > 0))
            {
                return _currentImage;
            }
            if (_image == null)
            {
                return null;
            }

            try
            {

                // A caller-supplied elapsed time replaces the running total before the interval is
                // added; the new total is written back at the end.
                if (elapsedTime != -1)
                {
                    this._timeSum = elapsedTime;
                    this._timeSum += interval;
                }
                else
                {

                    this._timeSum += interval;
                }


                int current = 0;

                int i = 0;
                // Finds the first frame whose cumulative end time reaches _timeSum. With three
                // frames of 100 and _timeSum 150 it stops at i = 1 (100 < 150, 200 >= 150); with
                // _timeSum 400 the loop runs out and i = 3.
                for (i = 0; i < FrameCount; i++)
                {
                    current += GetFrameTime(i);
                    if (current >= this._timeSum)
                    {
                        break;
                    }
                }
                // Reaching or passing the last frame ends the cycle. Time restarts at zero and the
                // completed-cycle count grows, so the last frame is shown once and the next call
                // starts over.
                if (i >= FrameCount - 1)
                {
                    _timeSum = 0;
                    i = FrameCount - 1;
                    _currentCycleCount++;
                }
                _CurrentIndex = i;
                if (IsSpeedFirst)
                {
                    // When _nodes has no frame at i, the current frame stays shown.
                    if (i < _nodes.Count)
                    {
                        _currentImage = _nodes[i];
                    }
                }
                else
                {
                    FrameDimension dimension = new FrameDimension(_image.FrameDimensionsList[0]);
                    int count = _image.GetFrameCount(dimension);
                    if (i < count)
                    {
                        // The previous copy is disposed before the new frame is copied, so a frame
                        // returned by an earlier call must not be used after this one in this
                        // mode.
                        _image.SelectActiveFrame(dimension, i);
                        if (_currentImage != null)
                        {
                            _currentImage.Dispose();
                        }
                        this._currentImage = new Bitmap(this._image);
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }

            if (elapsedTime != -1)
            {
                elapsedTime = this._timeSum;
            }

            return _currentImage;
        }
        public ListCollection<Bitmap> Images
        {
            get
            {
                if (!IsSpeedFirst)
                {
                    // In this mode the frame count is reread from _image on each access.
                    FrameDimension dimension = new FrameDimension(_image.FrameDimensionsList[0]);
                    _frameCount = _image.GetFrameCount(dimension);
                    if (_frameCount > 1 && _nodes.Count == 0)
                    {
                        // Frames are built on the first read in this mode and reused by later
                        // reads.
                        _frameFrequency = _image.PropertyItems[0].Value.GetLength(0) / FrameCount;
                        _time = _image.PropertyItems[0].Value;
                        for (int i = 0; i < _frameCount; i++)
                        {
                            _image.SelectActiveFrame(dimension, i);
                            Bitmap newImage = new Bitmap(_image);
                            _nodes.Add(newImage);
                        }
                    }
                }
                // In speed-first mode this is the list built by ParseImage.
                return _nodes;
            }
        }

        public AmigoImage Clone()
        {
            // The copy shares _image and _previewImg with this instance and uses non-speed-first
            // mode, so disposing the source with bDisposeImg through either one affects the other.
            return new AmigoImage(this._image, this._cycleCount, this._previewImg);
        }
    }
}
