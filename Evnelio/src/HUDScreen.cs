/*
 * A MenuScreen with an empty title whose LoadContent adds one hud_main menu item, sized and placed
 * as fractions of the viewport so that it follows the resolution.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class HUDScreen : MenuScreen
    {
        protected enum Items
        {
            MAIN,
            END
        }

        //Constructor
        public HUDScreen(): base("")
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();

            Viewport vp = ScreenManager.GraphicsDevice.Viewport;

            int screenHeight = vp.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            float scaleX = (float)screenWidth;
            scaleX /= 1920;

            Color text = new Color(255, 211, 0);
            scaleX *= .6f;

            //Create Menu Items:
            Texture2D mainTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/hud_main");
            

            // At 1920x1080 the two sizes are (int)(1080*0.159)=171 and (int)(1920*0.367)=704.
            m_menuItems.Add(new MenuItem("", mainTexture,
                       (int)(screenHeight * 0.159f), (int)(screenWidth * 0.367f), 1, Color.Black));
            // Items.MAIN is 0, so this reaches the item just added only while it is the first in
            // m_menuItems. At 1920x1080 it lands at about (82.6, 829.4).
            m_menuItems[(int)Items.MAIN].NewPosition(new Vector2
            (
                screenWidth * .043f,
                screenHeight * .768f
            ));
        }
    }
}
