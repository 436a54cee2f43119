/*
 * Pairs an emoticon's shortcut key and name with an AmigoImage built from its dynamic image, play
 * count and static image. Image reads that AmigoImage's CurrentImage, while StaticImage is kept
 * separately in this class. SrcKey is optional and is set only from outside.
 */
using System.Drawing;
using Imps.Client.Resource;
using Imps.Utils;

namespace Imps.Client.Resource
{
    public class Emoticon
    {

        private AmigoImage _image;
        private string _key;
        private string _name;
        /// <summary>
        /// Null until assigned through SrcKey; neither constructor sets it.
        /// </summary>
        private string _srcKey;
        private Image _staticImage;

        /// <summary>
        /// circles and both images go unchanged to AmigoImage, and the same static image is also
        /// kept in _staticImage.
        /// </summary>
        public Emoticon(string key, Image staticImage, Image dynamicImage, string name, int circles)
        {
            this._key = key;
            this._image = new AmigoImage(dynamicImage, circles, staticImage);
            this._name = name;
            this._staticImage = staticImage;
        }

        /// <summary>
        /// 表情构造函数，增加表情是否每幅图片播放一次的参数
        /// </summary>
        /// <param name="key">快捷码</param>
        /// <param name="staticImage">静态图Image对象</param>
        /// <param name="dynamicImage">动态图Image对象</param>
        /// <param name="name">表情名称</param>
        /// <param name="circles">播放次数</param>
        public Emoticon(string key, Image staticImage, Image dynamicImage, string name, int circles, bool isImgSpeed1ST)
        {
            this._key = key;
            // isImgSpeed1ST is passed unchanged to the four-argument AmigoImage constructor.
            this._image = new AmigoImage(dynamicImage, circles, staticImage, isImgSpeed1ST);
            this._name = name;
            this._staticImage = staticImage;
        }
        public AmigoImage AmigoImage
        {
            get
            {
                return this._image;
            }
        }

        public string Description
        {
            get
            {
                // Joins name and key with two spaces: name "Smile" with key ":)" gives "Smile
                // :)".
                return string.Format("{0}  {1}", this._name, this.Key);
            }
        }

        public Image Image
        {
            get
            {
                // Read from the AmigoImage on each access rather than stored in this class.
                return this._image.CurrentImage;
            }
        }

        public string Key
        {
            get
            {
                return this._key;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string SrcKey
        {
            get
            {
                return this._srcKey;
            }
            set
            {
                this._srcKey = value;
            }
        }

        public Image StaticImage
        {
            get
            {
                return this._staticImage;
            }
            set
            {
                // Replaces only this field; the AmigoImage keeps the static image it was given at
                // construction.
                this._staticImage = value;
            }
        }
    }
}
