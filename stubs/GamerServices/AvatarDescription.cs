// Stand-in for the console's avatar system (Microsoft.Xna.Framework.GamerServices, not in MonoGame):
// the avatar description. There is no avatar service: a gamer's description completes at once.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Describes an avatar's look.
    /// </summary>
    public class AvatarDescription
    {
        private AvatarDescription(bool isValid)
        {
            IsValid = isValid;
        }

        /// <summary>
        /// Whether the description can be drawn: false only when no gamer was given.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// A random avatar.
        /// </summary>
        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription(true);
        }

        /// <summary>
        /// Gets a gamer's avatar: completes at once and calls the callback before returning.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object asyncState)
        {
            DescriptionResult result = new DescriptionResult(new AvatarDescription(gamer != null), asyncState);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        /// <summary>
        /// The description got by BeginGetFromGamer.
        /// </summary>
        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((DescriptionResult)result).Description;
        }

        /// <summary>
        /// The finished operation of BeginGetFromGamer.
        /// </summary>
        private class DescriptionResult : IAsyncResult
        {
            private ManualResetEvent m_waitHandle;

            public DescriptionResult(AvatarDescription description, object asyncState)
            {
                Description = description;
                AsyncState = asyncState;
            }

            public AvatarDescription Description { get; private set; }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    if (m_waitHandle == null)
                    {
                        m_waitHandle = new ManualResetEvent(true);
                    }
                    return m_waitHandle;
                }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
