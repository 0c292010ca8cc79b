// Stand-in for the QRCoder.Xaml package, which no package registry serves: hands on to QRCoder 1.4.1's
// own QRCoder.XamlQRCode (net40 build), which draws the code as a WPF DrawingImage.
using System.Windows.Media;

namespace QRCoder.Xaml
{
    public class XamlQRCode
    {
        private readonly QRCoder.XamlQRCode _qrCode;

        public XamlQRCode(QRCodeData data) => _qrCode = new QRCoder.XamlQRCode(data);

        public DrawingImage GetGraphic(int pixelsPerModule, string darkColorHex, string lightColorHex) =>
            _qrCode.GetGraphic(pixelsPerModule, darkColorHex, lightColorHex);
    }
}
