/*
 * Describes one bindable piece of content with text and image data; only Image raises change
 * notifications, so a view updates when Image is assigned after binding, while the other
 * properties are read once.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace ElmeLin
{
    public class Paragraph : NotificationObject
    {
        public string Type { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        private string _image;
        public string Image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    this.RaisePropertyChanged(() => this.Image);
                }
            }
        }

        public double ImageWidth { get; set; }
        public double ImageHeight { get; set; }

        public string Weight { get; set; }
    }
}
