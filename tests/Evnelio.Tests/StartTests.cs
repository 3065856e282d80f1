/*
 * Two start-up checks. One plays the real game from the logo to the main menu and expects a save
 * device that is ready. The other builds the text overlay without its constructor and checks that
 * text written while the overlay is hidden does not pile up.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using VALTETRA.BELRABEX.Xedge;
using Xunit;

namespace Evnelio.Tests
{
    public class StartTests
    {
        [Fact]
        public void LogoThenPressStartChoosesTheSaveDeviceAndOpensTheMainMenu()
        {
            GameDriver.Play(typeof(StartTests), nameof(StartScript));
        }

        static IEnumerable StartScript(GameDriver d)
        {
            yield return d.UntilScreen<LogoScreen>(5);
            yield return d.ToMainMenu();
            Assert.NotNull(Global.SaveDevice);
            Assert.True(Global.SaveDevice.IsReady);
        }

        /// <summary>The game's text overlay, hidden, keeps no text from the frames it skips.</summary>
        [Fact]
        public void TextWrittenWhileTheOverlayIsHiddenIsNotKept()
        {
            TextOutput text = (TextOutput)RuntimeHelpers.GetUninitializedObject(typeof(TextOutput));
            FieldInfo list = typeof(TextOutput).GetField("m_List", BindingFlags.Instance | BindingFlags.NonPublic);
            // Skipping the constructor leaves m_List empty, so a list of the field's own type is
            // created for it.
            list.SetValue(text, Activator.CreateInstance(list.FieldType));
            text.Hide();
            for (int frame = 0; frame < 3; frame++)
            {
                text.WriteAt(0, 0, "frame " + frame);
                text.Draw(new GameTime());
            }
            // After three rounds of writing and drawing while hidden, nothing remains in the list.
            Assert.Empty((ICollection)list.GetValue(text));
        }
    }
}
