/*
 * The resource ids, as Xamarin.Android generates them: just the ids and layouts the code uses.
 */
namespace Project_Carma
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int button4 = 0x7f080000;
            public const int button5 = 0x7f080001;
            public const int editText1 = 0x7f080002;
            public const int editText3 = 0x7f080003;
            public const int editText4 = 0x7f080004;
            public const int frameLayout1 = 0x7f080005;
            public const int frameLayout2 = 0x7f080006;
            public const int help = 0x7f080007;
            public const int imageView = 0x7f080008;
            public const int imageView19 = 0x7f080009;
            public const int instagram = 0x7f08000a;
            public const int textView1 = 0x7f08000b;
            public const int textView14 = 0x7f08000c;
            public const int textView15 = 0x7f08000d;
            public const int textView18 = 0x7f08000e;
            public const int textView2 = 0x7f08000f;
            public const int textView21 = 0x7f080010;
            public const int textView23 = 0x7f080011;
            public const int webView = 0x7f080012;
        }

        public partial class Layout
        {
            public const int bot = 0x7f0b0000;
            public const int help = 0x7f0b0001;
            public const int login = 0x7f0b0002;
        }
    }
}
