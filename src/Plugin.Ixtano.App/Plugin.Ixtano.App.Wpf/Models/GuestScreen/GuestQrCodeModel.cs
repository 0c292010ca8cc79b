/*
 * Backs the guest-facing screen that shows a title, a description and a QR code on a colored
 * background. Each of the three Set…State methods sets the texts, the background brush and a
 * freshly generated QR image. The QR image is drawn in white, and its background hex matches the
 * brush. The three states differ only in the background color passed.
 */
using System.Windows.Media;
using Plugin.Ixtano.App.Wpf.Base;

namespace Plugin.Ixtano.App.Wpf.Models.GuestScreen;

public class GuestQrCodeModel : BaseModel
{
    #region Props

    private DrawingImage _qrCodeSource;

    private SolidColorBrush _backGroundColorBrush;

    private string _title;

    private string _description;

    public string Title
    {
        get => _title;
        set
        {
            if (_title != value)
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            if (_description != value)
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }

    public DrawingImage QrCodeSource
    {
        get => _qrCodeSource;
        set
        {
            if (_qrCodeSource != value)
            {
                _qrCodeSource = value;
                OnPropertyChanged(nameof(QrCodeSource));
            }
        }
    }

    public SolidColorBrush BackGroundColorBrush
    {
        get => _backGroundColorBrush;
        set
        {
            if (_backGroundColorBrush != value)
            {
                _backGroundColorBrush = value;
                OnPropertyChanged(nameof(BackGroundColorBrush));
            }
        }
    }

    #endregion

    #region Construct

    public GuestQrCodeModel()
    {
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Generates the QR matrix with QRCoder at ECC level L, the lowest error-correction level. It
    /// is rendered as a XAML DrawingImage at 10 units per module, in the given foreground and
    /// background colors.
    /// </summary>
    private DrawingImage CreateQrCode(string plainText, string qrColorHex, string backgroundColorHex)
    {
        var qrCodeCreator = new QRCoder.Xaml.XamlQRCode(new QRCoder.QRCodeGenerator().CreateQrCode(plainText, QRCoder.QRCodeGenerator.ECCLevel.L));
        return qrCodeCreator.GetGraphic(10, qrColorHex, backgroundColorHex);
    }

    private void SetBackGroundColor(Color color)
    {
        BackGroundColorBrush = new SolidColorBrush(color);
    }

    #endregion

    #region Actions

    public void SetNormalState(string title, string description, string qrValue)
    {
        Title = title;
        Description = description;
        SetBackGroundColor(Colors.Black);
        // #FF000000 equals Colors.Black, so the code's background blends into the window
        // background.
        QrCodeSource = CreateQrCode(qrValue, "#FFFFFFFF", "#FF000000");
    }

    public void SetSuccessState(string title, string description, string qrValue)
    {
        Title = title;
        Description = description;
        // ARGB 255, 0, 176, 118 is #FF00B076 in hex, the same color passed as the QR background
        // below.
        SetBackGroundColor(Color.FromArgb(255, 0, 176, 118));
        QrCodeSource = CreateQrCode(qrValue, "#FFFFFFFF", "#FF00B076");
    }

    public void SetFailState(string title, string description, string qrValue)
    {
        Title = title;
        Description = description;
        // ARGB 255, 213, 69, 69 is #FFD54545 in hex, matching the QR background below.
        SetBackGroundColor(Color.FromArgb(255, 213, 69, 69));
        QrCodeSource =  CreateQrCode(qrValue, "#FFFFFFFF", "#FFD54545");
    }

    #endregion
}
