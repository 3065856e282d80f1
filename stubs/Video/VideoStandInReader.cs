// Stand-in content reader for the video stand-in (MonoGame DesktopGL cannot read videos).
// Format (little-endian): float durationSeconds; int width; int height; float framesPerSecond.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// Reads a Video from a placeholder .xnb.
    /// </summary>
    public class VideoStandInReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            float durationSeconds = input.ReadSingle();
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            float framesPerSecond = input.ReadSingle();

            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video(graphics.GraphicsDevice, TimeSpan.FromSeconds(durationSeconds), width, height, framesPerSecond);
        }
    }
}
