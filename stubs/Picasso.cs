/*
 * Stand-in for Square.Picasso: the ImageView shows the URL it is given; nothing is downloaded.
 */
using Android.Content;
using Android.Widget;

namespace Square.Picasso
{
    public class Picasso
    {
        public static Picasso With(Context context) => new Picasso();

        public RequestCreator Load(string path) => new RequestCreator(path);
    }

    public class RequestCreator
    {
        private readonly string path;

        internal RequestCreator(string path) => this.path = path;

        public void Into(ImageView target) => target.Image = path;
    }
}
