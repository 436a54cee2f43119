/*
 * Pairs an image with a text description for a settable portrait. The image is fixed at
 * construction, while the description can be changed later through its setter.
 */
#define TRACE
#define DEBUG
using System.Drawing;

namespace Imps.Client.Resource
{
	#region Class Portrait

    /// <summary>
    /// Portrait container class
    /// Used for representing settable user/group portraits
    /// </summary>
	public class Portrait
	{
		private string _description;
		private Image _image;
        public Portrait(Image image, string description)
        {
            _image = image;
            _description = description;
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public Image Image
        {
            get { return _image; }
        }

	}

	#endregion


}
