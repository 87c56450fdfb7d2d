using System;

using WPFLight;
using WPFLight.Components;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Tasks;
using xFunc.Maths.Renderer;

namespace Graph3D.Views
{
    public class InfoView : Control
    {
        WPFLight.Components.Rectangle rcBackground;
        Button cmdMarketplace, cmdContact;
        Label lblCopyright;

        Image imgLogo;
        Texture2D txLogo;

        public InfoView(Game game, Control parent)
            : base(game, parent)
        {
            //Set try to center
            VerticalAlignment = VerticalAlignment.Center;
            // The panel is left-aligned and 390 wide, and the 80 top and 100 bottom margins shrink
            // the vertically centred area.
            HorizontalAlignment = HorizontalAlignment.Left;
            Margin = new Thickness(0, 80, 0, 100);
            Width = 390;

            rcBackground = new WPFLight.Components.Rectangle(game, this);
            rcBackground.Background = new Color(0.2f, 0.2f, 0.2f, 0.4f);
            rcBackground.BorderColor = new Color(1, 1, 1, 0.1f);
            rcBackground.BorderThickness = new Thickness(1);
            // The 22-unit right margin keeps the background short of the panel's right edge.
            rcBackground.Margin = new Thickness(0, 0, 22, 0);
            rcBackground.VerticalAlignment = VerticalAlignment.Center;
            rcBackground.HorizontalAlignment = HorizontalAlignment.Center;
            Children.Add(rcBackground);

            cmdMarketplace = new Button(game, this, Fonts.Large);
            cmdMarketplace.HorizontalAlignment = HorizontalAlignment.Left;
            cmdMarketplace.VerticalAlignment = VerticalAlignment.Top;
            cmdMarketplace.Width = 220;
            cmdMarketplace.Height = 55;
            cmdMarketplace.FontScale = 0.4f;
            cmdMarketplace.Foreground = Color.White;
            cmdMarketplace.Background = new Color(0.7f, 0.7f, 0.7f, 0.5f);
            cmdMarketplace.Text = "PLAY STORE";
            cmdMarketplace.Click += (sender, e) =>
            {
                try
                {
                    // The identifier and the Applications content type select which store entry
                    // the detail page shows.
                    MarketplaceDetailTask mdt = new MarketplaceDetailTask()
                    {
                        ContentIdentifier = "com.RalriTo.VisualGraph3D",
                        ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications
                    };

                    mdt.Show();
                }
                catch
                { }
            };
            Children.Add(cmdMarketplace);

            cmdContact = new Button(game, this, Fonts.Large);
            cmdContact.HorizontalAlignment = HorizontalAlignment.Left;
            cmdContact.VerticalAlignment = VerticalAlignment.Top;
            cmdContact.Width = 220;
            cmdContact.Height = 55;
            cmdContact.FontScale = 0.4f;
            cmdContact.Foreground = Color.White;
            cmdContact.Background = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            cmdContact.Text = "CONTACT";
            cmdContact.Click += (sender, e) =>
            {
                try
                {
                    // send email
                    var email = new EmailComposeTask();
                    // The draft is pre-filled with recipient, subject and body, and the user still
                    // sends it from the compose screen.
                    email.To = "support@visualgraph.example";
                    email.Subject = "VisualGraph 3D";
                    email.Body = "... very nice App ;)";
                    email.Show();
                }
                catch
                { }
            };
            Children.Add(cmdContact);

            // The buttons stack vertically 82 from the left: the first spans 155 to 210 from the
            // top and the second starts at 220, which leaves a 10-unit gap.
            cmdMarketplace.Margin = new Thickness(82, 155, 0, 0);
            cmdContact.Margin = new Thickness(82, 220, 0, 0);

            lblCopyright = new Label(game, this, Fonts.Large);
            lblCopyright.VerticalAlignment = VerticalAlignment.Top;
            lblCopyright.HorizontalAlignment = HorizontalAlignment.Left;
            lblCopyright.Height = 55;
            lblCopyright.Margin = new Thickness(60, 115, 0, 0);
            lblCopyright.FontScale = 0.28f;
            lblCopyright.Alpha = 0.6f;
            lblCopyright.Foreground = new Color(1, 1, 1, 0.4f);
            // The year is read once, when the view is constructed, so the text stays fixed for the
            // life of the view.
            lblCopyright.Text = "(C) " + DateTime.Now.Year + " Ixviro Pelleto";
            Children.Add(lblCopyright);
        }

        public override void Initialize()
        {
            // The texture is loaded by asset name through Game.Content, so that asset must exist
            // in the content manager or Load throws.
            txLogo = Game.Content.Load<Texture2D>("VisualGraph3D");

            // The image is created here rather than in the constructor because it needs the loaded
            // texture, so it joins the children after every control from the constructor.
            imgLogo = new Image(Game, this, txLogo);
            imgLogo.VerticalAlignment = VerticalAlignment.Top;
            imgLogo.HorizontalAlignment = HorizontalAlignment.Left;
            imgLogo.Width = 400;
            imgLogo.Height = 170;
            imgLogo.Margin = new Thickness(-10, 0, 0, 0);
            Children.Add(imgLogo);

            // base.Initialize is called last, so the logo is already among the children when the
            // base class runs.
            base.Initialize();
        }
    }
}
