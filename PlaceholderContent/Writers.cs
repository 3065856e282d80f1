// One writer per kind of placeholder asset, each writing the data its content reader reads:
// MonoGame's readers for textures, models, sounds, songs and effects, the stand-ins' readers
// in stubs/ (XNAnimation, Video, CustomAvatarAnimation) for skinned models, video and avatar clips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace PlaceholderContent
{
    /// <summary>
    /// Writes the placeholder .xnb of each kind.
    /// </summary>
    public static class Writers
    {
        private const string Readers = "Microsoft.Xna.Framework.Content.";
        private const long TicksPerSecond = 10000000;
        private const int SampleRate = 22050;

        /// <summary>
        /// Clip names of every skinned model (the clips the characters play), each one second long.
        /// </summary>
        private static readonly string[] m_clips =
        {
            "Idle", "Walk", "JumpStart", "JumpIdle", "JumpEnd", "Dash", "DashHit", "DashEnd", "DashCharge",
            "DashChargeEnd", "Quick", "Quick2", "Quick3", "AirQuick", "AirQuick2", "AirQuick3", "Heavy",
            "HeavyStart", "HeavyHit", "HeavyEnd", "Block", "TakeHit", "Death", "DeathFall", "Taunt", "Throw",
            "Shoot", "Attack"
        };

        /// <summary>
        /// The standard skeleton: name, parent index and bind pose offset from the parent.
        /// "cha_hero_sword" is looked up by name by the player (Player.cs), so it is added under Root.
        /// </summary>
        private static readonly (string Name, int Parent, Vector3 Offset)[] m_skeleton =
        {
            ("Root", -1, Vector3.Zero),
            ("Spine", 0, new Vector3(0, 1.5f, 0)),
            ("Head", 1, new Vector3(0, 1.2f, 0)),
            ("R_Hand", 1, new Vector3(0.6f, 0.3f, 0)),
            ("L_Hand", 1, new Vector3(-0.6f, 0.3f, 0)),
            ("Weapon", 3, new Vector3(0.2f, 0, 0)),
            ("cha_hero_sword", 0, new Vector3(0.8f, 1.8f, 0)),
        };

        /// <summary>
        /// 72x72 flat mid-grey ("transparent": fully transparent), SurfaceFormat.Color, one mip level.
        /// </summary>
        public static void Texture(string _path, string _arguments)
        {
            byte[] pixel = _arguments == "transparent" ? new byte[] { 0, 0, 0, 0 } : new byte[] { 128, 128, 128, 255 };
            WriteXnb(_path, new[] { Readers + "Texture2DReader" }, 0, w =>
            {
                w.Write(0);
                w.Write(72);
                w.Write(72);
                w.Write(1);
                w.Write(72 * 72 * 4);
                for (int i = 0; i < 72 * 72; i++)
                {
                    w.Write(pixel);
                }
            });
        }

        /// <summary>
        /// One grey box per comma separated mesh name (default one mesh "Box"), each on its own bone.
        /// </summary>
        public static void Model(string _path, string _meshNames)
        {
            List<(string, List<float[]>, List<ushort>)> meshes = new List<(string, List<float[]>, List<ushort>)>();
            foreach (string name in (_meshNames == "" ? "Box" : _meshNames).Split(','))
            {
                List<float[]> vertices = new List<float[]>();
                List<ushort> indices = new List<ushort>();
                Box(new Vector3(-0.5f), new Vector3(0.5f), vertices, indices);
                meshes.Add((name.Trim(), vertices, indices));
            }
            WriteModel(_path, meshes);
        }

        /// <summary>
        /// One mesh "Collision" whose vertices are the polygon points "x,y;x,y;..." as (x, 0, y), in order.
        /// </summary>
        public static void CollisionModel(string _path, string _points)
        {
            List<float[]> vertices = new List<float[]>();
            List<ushort> indices = new List<ushort>();
            foreach (string point in _points.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] xy = point.Split(',');
                vertices.Add(new float[] { Float(xy[0]), 0, Float(xy[1]), 0, 1, 0, 0, 0 });
            }
            if (vertices.Count < 3)
            {
                throw new FormatException(_path + ": a CollisionModel needs at least 3 points \"x,y;x,y;x,y\"");
            }
            for (int i = 2; i < vertices.Count; i++)
            {
                indices.AddRange(new ushort[] { 0, (ushort)(i - 1), (ushort)i });
            }
            WriteModel(_path, new List<(string, List<float[]>, List<ushort>)> { ("Collision", vertices, indices) });
        }

        /// <summary>
        /// The stand-in SkinnedModel: the standard skeleton, every clip holding the bind pose, and a box
        /// skinned to Root.
        /// </summary>
        public static void SkinnedModel(string _path)
        {
            WriteXnb(_path, new[] { "XNAnimation.SkinnedModelReader, Evnelio" }, 0, w =>
            {
                Matrix4x4[] absolute = new Matrix4x4[m_skeleton.Length];
                w.Write(m_skeleton.Length);
                for (int i = 0; i < m_skeleton.Length; i++)
                {
                    Matrix4x4 local = Matrix4x4.CreateTranslation(m_skeleton[i].Offset);
                    absolute[i] = m_skeleton[i].Parent < 0 ? local : local * absolute[m_skeleton[i].Parent];
                    Matrix4x4.Invert(absolute[i], out Matrix4x4 inverse);
                    w.Write(m_skeleton[i].Name);
                    w.Write(m_skeleton[i].Parent);
                    WriteMatrix(w, local);
                    WriteMatrix(w, inverse);
                }

                w.Write(m_clips.Length);
                foreach (string clip in m_clips)
                {
                    w.Write(clip);
                    w.Write(TicksPerSecond);
                    w.Write(m_skeleton.Length);
                    for (int i = 0; i < m_skeleton.Length; i++)
                    {
                        w.Write(i);
                        w.Write(2);
                        foreach (long time in new[] { 0, TicksPerSecond })
                        {
                            w.Write(time);
                            WriteMatrix(w, Matrix4x4.CreateTranslation(m_skeleton[i].Offset));
                        }
                    }
                }

                List<float[]> vertices = new List<float[]>();
                List<ushort> indices = new List<ushort>();
                Box(new Vector3(-0.75f, 0, -0.75f), new Vector3(0.75f, 3.5f, 0.75f), vertices, indices);
                w.Write(1);
                w.Write("Box");
                w.Write(vertices.Count);
                foreach (float[] vertex in vertices)
                {
                    WriteFloats(w, vertex);
                    w.Write(new byte[] { 0, 0, 0, 0 });
                    WriteFloats(w, new float[] { 1, 0, 0, 0 });
                }
                w.Write(indices.Count);
                indices.ForEach(w.Write);
            });
        }

        /// <summary>
        /// A tenth of a second of silence: 16-bit PCM, mono, 22050 Hz.
        /// </summary>
        public static void SoundEffect(string _path)
        {
            int samples = SampleRate / 10;
            WriteXnb(_path, new[] { Readers + "SoundEffectReader" }, 0, w =>
            {
                w.Write(18);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(SampleRate);
                w.Write(SampleRate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
                w.Write(0);
                w.Write(samples);
                w.Write(100);
            });
        }

        /// <summary>
        /// A song pointing at "&lt;asset file name&gt;.ogg" beside its .xnb (the SongReader resolves the
        /// path against the .xnb's folder), a copy of the shipped one second of silence.
        /// </summary>
        public static void Song(string _path)
        {
            string ogg = Path.GetFileNameWithoutExtension(_path) + ".ogg";
            File.Copy(Path.Combine(AppContext.BaseDirectory, "silence.ogg"), Path.Combine(Path.GetDirectoryName(_path), ogg), true);
            WriteXnb(_path, new[] { Readers + "SongReader", Readers + "Int32Reader" }, 0, w =>
            {
                w.Write(ogg);
                w.Write7BitEncodedInt(2);
                w.Write(1000);
            });
        }

        /// <summary>
        /// One of the MGFX effects of Effects.cs, by name.
        /// </summary>
        public static void Effect(string _path, string _name)
        {
            byte[] mgfx = Effects.Mgfx(_name);
            WriteXnb(_path, new[] { Readers + "EffectReader" }, 0, w =>
            {
                w.Write(mgfx.Length);
                w.Write(mgfx);
            });
        }

        /// <summary>
        /// The stand-in Video: six seconds of 1280x720 at 30 frames a second.
        /// </summary>
        public static void Video(string _path)
        {
            WriteXnb(_path, new[] { "Microsoft.Xna.Framework.Media.VideoStandInReader, Evnelio" }, 0, w =>
            {
                w.Write(6f);
                w.Write(1280);
                w.Write(720);
                w.Write(30f);
            });
        }

        /// <summary>
        /// The stand-in avatar clip, named after the asset's last '_' part: one second, bones 0..70 at
        /// identity, no expressions.
        /// </summary>
        public static void AvatarAnimation(string _path)
        {
            string name = Path.GetFileNameWithoutExtension(_path);
            WriteXnb(_path, new[] { "CustomAvatarAnimation.CustomAvatarAnimationDataReader, Evnelio" }, 0, w =>
            {
                w.Write(name.Substring(name.LastIndexOf('_') + 1));
                w.Write(TicksPerSecond);
                w.Write(71);
                for (int bone = 0; bone < 71; bone++)
                {
                    w.Write(bone);
                    w.Write(0L);
                    WriteMatrix(w, Matrix4x4.Identity);
                }
                w.Write(0);
            });
        }

        /// <summary>
        /// A Model in MonoGame's ModelReader format: bone 0 "Root" with one child bone per mesh (all
        /// identity); each mesh has one part whose vertex buffer (Position, Normal, TextureCoordinate),
        /// index buffer and grey BasicEffect are shared resources.
        /// </summary>
        private static void WriteModel(string _path, List<(string Name, List<float[]> Vertices, List<ushort> Indices)> _meshes)
        {
            string[] readers =
            {
                Readers + "ModelReader", Readers + "StringReader", Readers + "VertexBufferReader",
                Readers + "VertexDeclarationReader", Readers + "IndexBufferReader", Readers + "BasicEffectReader"
            };
            WriteXnb(_path, readers, 3 * _meshes.Count, w =>
            {
                w.Write((uint)_meshes.Count + 1);
                for (int i = 0; i <= _meshes.Count; i++)
                {
                    w.Write7BitEncodedInt(2);
                    w.Write(i == 0 ? "Root" : _meshes[i - 1].Name);
                    WriteMatrix(w, Matrix4x4.Identity);
                }
                WriteBone(w, _meshes.Count, -1);
                w.Write((uint)_meshes.Count);
                for (int i = 1; i <= _meshes.Count; i++)
                {
                    WriteBone(w, _meshes.Count, i);
                }
                for (int i = 1; i <= _meshes.Count; i++)
                {
                    WriteBone(w, _meshes.Count, 0);
                    w.Write(0u);
                }

                w.Write(_meshes.Count);
                for (int i = 0; i < _meshes.Count; i++)
                {
                    Vector3 min = new Vector3(float.MaxValue);
                    Vector3 max = new Vector3(float.MinValue);
                    foreach (float[] v in _meshes[i].Vertices)
                    {
                        min = Vector3.Min(min, new Vector3(v[0], v[1], v[2]));
                        max = Vector3.Max(max, new Vector3(v[0], v[1], v[2]));
                    }
                    w.Write7BitEncodedInt(2);
                    w.Write(_meshes[i].Name);
                    WriteBone(w, _meshes.Count, i + 1);
                    WriteFloats(w, new[] { (min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2, (max - min).Length() / 2 });
                    w.Write7BitEncodedInt(0);
                    w.Write(1);
                    w.Write(0);
                    w.Write(_meshes[i].Vertices.Count);
                    w.Write(0);
                    w.Write(_meshes[i].Indices.Count / 3);
                    w.Write7BitEncodedInt(0);
                    w.Write7BitEncodedInt(3 * i + 1);
                    w.Write7BitEncodedInt(3 * i + 2);
                    w.Write7BitEncodedInt(3 * i + 3);
                }
                WriteBone(w, _meshes.Count, 0);
                w.Write7BitEncodedInt(0);

                foreach (var mesh in _meshes)
                {
                    // Vertex buffer: declaration (stride, elements: offset, format, usage, usage index).
                    w.Write7BitEncodedInt(3);
                    w.Write(32);
                    w.Write(3);
                    foreach (int[] element in new[] { new[] { 0, 2, 0 }, new[] { 12, 2, 3 }, new[] { 24, 1, 2 } })
                    {
                        w.Write(element[0]);
                        w.Write(element[1]);
                        w.Write(element[2]);
                        w.Write(0);
                    }
                    w.Write((uint)mesh.Vertices.Count);
                    mesh.Vertices.ForEach(v => WriteFloats(w, v));

                    w.Write7BitEncodedInt(5);
                    w.Write(true);
                    w.Write(mesh.Indices.Count * 2);
                    mesh.Indices.ForEach(w.Write);

                    // BasicEffect: no texture, diffuse, emissive, specular, specular power, alpha, vertex colours.
                    w.Write7BitEncodedInt(6);
                    w.Write("");
                    WriteFloats(w, new float[] { 0.5f, 0.5f, 0.5f, 0, 0, 0, 0, 0, 0, 16, 1 });
                    w.Write(false);
                }
            });
        }

        /// <summary>
        /// Adds a box's 24 vertices (position, normal, texture coordinate) and 12 clockwise triangles.
        /// </summary>
        private static void Box(Vector3 _min, Vector3 _max, List<float[]> _vertices, List<ushort> _indices)
        {
            Vector3 center = (_min + _max) / 2;
            Vector3 half = (_max - _min) / 2;
            foreach (Vector3 normal in new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ })
            {
                Vector3 side = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 up = Vector3.Cross(normal, side);
                ushort first = (ushort)_vertices.Count;
                foreach (Vector2 corner in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) })
                {
                    Vector3 position = center + (normal + side * corner.X + up * corner.Y) * half;
                    _vertices.Add(new[] { position.X, position.Y, position.Z, normal.X, normal.Y, normal.Z, (corner.X + 1) / 2, (1 - corner.Y) / 2 });
                }
                _indices.AddRange(new ushort[] { first, (ushort)(first + 2), (ushort)(first + 1), first, (ushort)(first + 3), (ushort)(first + 2) });
            }
        }

        /// <summary>
        /// Writes an .xnb: the XNB header, the reader list, the shared resource count, then the primary
        /// object (first reader) with whatever _write adds after it, and patches in the file size.
        /// </summary>
        private static void WriteXnb(string _path, string[] _readers, int _sharedResources, Action<BinaryWriter> _write)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
            w.Write(0);
            w.Write7BitEncodedInt(_readers.Length);
            foreach (string reader in _readers)
            {
                w.Write(reader);
                w.Write(0);
            }
            w.Write7BitEncodedInt(_sharedResources);
            w.Write7BitEncodedInt(1);
            _write(w);
            w.Seek(6, SeekOrigin.Begin);
            w.Write((int)stream.Length);
            File.WriteAllBytes(_path, stream.ToArray());
        }

        /// <summary>
        /// A bone reference: index + 1 (0 = none), in one byte below 255 bones, else in four.
        /// </summary>
        private static void WriteBone(BinaryWriter _w, int _meshCount, int _bone)
        {
            if (_meshCount + 1 < 255)
            {
                _w.Write((byte)(_bone + 1));
            }
            else
            {
                _w.Write((uint)(_bone + 1));
            }
        }

        private static void WriteMatrix(BinaryWriter _w, Matrix4x4 _m)
        {
            WriteFloats(_w, new[] { _m.M11, _m.M12, _m.M13, _m.M14, _m.M21, _m.M22, _m.M23, _m.M24,
                                    _m.M31, _m.M32, _m.M33, _m.M34, _m.M41, _m.M42, _m.M43, _m.M44 });
        }

        private static void WriteFloats(BinaryWriter _w, float[] _values)
        {
            foreach (float value in _values)
            {
                _w.Write(value);
            }
        }

        private static float Float(string _text)
        {
            return float.Parse(_text.Trim(), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
