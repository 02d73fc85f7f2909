// Stands in for XNA 4.0's AvatarDescription and AvatarBodyType (Microsoft.Xna.Framework.GamerServices).
// A description is 1021 bytes (the size the Xbox used; the game sends exactly that many). The stand-in's
// own layout: [0] marker, [1] body type, [2] height, [3..11] skin, shirt and trousers colours (RGB),
// [12..1019] the rest of the look (unused here), [1020] checksum of the bytes before it.
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Male,
        Female,
    }

    /// <summary>
    /// What an avatar looks like, as bytes that can be sent over the network.
    /// </summary>
    public class AvatarDescription
    {
        const int Size = 1021;
        const byte Marker = 0xA7;
        const float MinHeight = 1.6f;
        const float HeightRange = 0.25f;

        static readonly Random random = new Random();
        static readonly Color[] skinTones =
        {
            new Color(255, 224, 189), new Color(234, 192, 134), new Color(198, 134, 66),
            new Color(141, 85, 36), new Color(96, 60, 32),
        };

        readonly byte[] data;

        /// <summary>
        /// Keeps a copy of the bytes; IsValid says whether they are a description.
        /// </summary>
        public AvatarDescription(byte[] data)
        {
            this.data = data == null ? null : (byte[])data.Clone();
        }

        public byte[] Description
        {
            get { return data == null ? null : (byte[])data.Clone(); }
        }

        /// <summary>
        /// True for 1021 bytes with the marker and a matching checksum.
        /// </summary>
        public bool IsValid
        {
            get { return data != null && data.Length == Size && data[0] == Marker && data[Size - 1] == Checksum(data); }
        }

        /// <summary>
        /// Male for bytes that are not a valid description.
        /// </summary>
        public AvatarBodyType BodyType
        {
            get { return IsValid ? (AvatarBodyType)(data[1] & 1) : AvatarBodyType.Male; }
        }

        /// <summary>
        /// Height in metres, from the feet to the top of the head (1.6 to 1.85); 1.75 for bytes that
        /// are not a valid description.
        /// </summary>
        public float Height
        {
            get { return IsValid ? MinHeight + HeightRange * data[2] / 255f : 1.75f; }
        }

        internal Color SkinColor { get { return ColorAt(3); } }
        internal Color ShirtColor { get { return ColorAt(6); } }
        internal Color TrousersColor { get { return ColorAt(9); } }

        public static AvatarDescription CreateRandom()
        {
            lock (random)
            {
                return new AvatarDescription(Generate(random));
            }
        }

        /// <summary>
        /// Gets the gamer's avatar: derived from the gamertag, so the same gamer always has the same
        /// avatar. Completes at once and calls the callback on the calling thread.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            TaskCompletionSource<AvatarDescription> completion = new TaskCompletionSource<AvatarDescription>(state);
            completion.SetResult(new AvatarDescription(Generate(new Random(StableHash(gamer.Gamertag)))));
            if (callback != null)
            {
                callback(completion.Task);
            }
            return completion.Task;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((Task<AvatarDescription>)result).Result;
        }

        static byte[] Generate(Random source)
        {
            byte[] bytes = new byte[Size];
            source.NextBytes(bytes);
            bytes[0] = Marker;
            Color skin = skinTones[source.Next(skinTones.Length)];
            bytes[3] = skin.R;
            bytes[4] = skin.G;
            bytes[5] = skin.B;
            bytes[Size - 1] = Checksum(bytes);
            return bytes;
        }

        static byte Checksum(byte[] bytes)
        {
            int sum = 0;
            for (int i = 0; i < Size - 1; i++)
            {
                sum += bytes[i];
            }
            return (byte)sum;
        }

        /// <summary>
        /// FNV-1a over the characters: string.GetHashCode differs between runs.
        /// </summary>
        static int StableHash(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        Color ColorAt(int index)
        {
            return IsValid ? new Color(data[index], data[index + 1], data[index + 2]) : Color.Gray;
        }
    }
}
