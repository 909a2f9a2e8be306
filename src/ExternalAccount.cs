/*
 * Holds the icon, tooltip and command behind one external account button, which read-only bindable
 * properties expose. The second constructor builds the icon by downloading image bytes from a URL,
 * decoding them, re-encoding them as PNG and decoding that PNG into the stored image.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WindowsUI {
    public class ExternalAccount {
        private String mToolTip;
        private ImageSource mIcon;
        private ICommand mButtonAction;

        public ImageSource icon {
            get { return mIcon; }
            set { }
        }

        public ICommand authenticateExternalAccount {
            get { return mButtonAction; }
            set { }
        }

        public String toolTip {
            get { return mToolTip; }
            set { }
        }

        /// <summary>
        /// Stores the given command, image and tooltip as they are, with no conversion.
        /// </summary>
        public ExternalAccount(AuthenticateExternalAccountCommand buttonAction, ImageSource icon, String toolTip) {
            mButtonAction = buttonAction;
            mIcon = icon;
            mToolTip = toolTip;
        }

        public ExternalAccount(AuthenticateExternalAccountCommand buttonAction, String iconUrl, String toolTip) {
            // DownloadData blocks the calling thread until the whole response has arrived, and a
            // failed request throws out of the constructor.
            WebClient webClient = new WebClient();
            byte[] bytes = webClient.DownloadData(iconUrl);
            MemoryStream stream = new MemoryStream(bytes);
            BitmapImage bImg = new BitmapImage();
            bImg.BeginInit();
            bImg.StreamSource = stream;
            bImg.EndInit();

            // Writes the decoded bitmap's single frame as PNG into a second in-memory stream.
            MemoryStream strm = new MemoryStream();
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bImg));
            encoder.Save(strm);
            // Save leaves the stream at its end; the second bitmap reads it from the start.
            strm.Position = 0;

            // The icon that is finally kept is this PNG-backed image, not the first decoding of
            // the downloaded bytes.
            BitmapImage newBitmapImage = new BitmapImage();
            newBitmapImage.BeginInit();
            newBitmapImage.StreamSource = strm;
            newBitmapImage.EndInit();

            mButtonAction = buttonAction;
            mIcon = newBitmapImage;
            mToolTip = toolTip;
        }
    }
}
