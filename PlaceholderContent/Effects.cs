// The placeholder effects as MonoGame MGFX (version 10, OpenGL profile) with GLSL inside, holding
// exactly the parameters the game sets. They draw the texture plainly with the given transforms and
// colours.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PlaceholderContent
{
    /// <summary>
    /// Builds the MGFX bytes of the placeholder effects.
    /// </summary>
    public static class Effects
    {
        /// <summary>
        /// An effect parameter: name, rows x columns of floats (4x4 = matrix, 0x0 = the texture), the
        /// stage whose constants hold it and its starting value.
        /// </summary>
        private class Parameter
        {
            public string Name;
            public int Rows;
            public int Columns;
            /// <summary>
            /// True puts the parameter in the pixel stage's constant buffer and macros, false in
            /// the vertex stage's; for the texture it changes nothing, since a 0x0 parameter takes
            /// no register.
            /// </summary>
            public bool Pixel;
            public float[] Value;

            public Parameter(string _name, int _rows, int _columns, bool _pixel, params float[] _value)
            {
                Name = _name;
                Rows = _rows;
                Columns = _columns;
                Pixel = _pixel;
                // With no value given the start is rows x columns zeros, so the texture's is empty
                // and writes no floats to the parameter list.
                Value = _value.Length > 0 ? _value : new float[_rows * _columns];
                // A 4x4 parameter always starts as the identity, whatever value was passed.
                if (_rows == 4)
                {
                    Value = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
                }
            }
        }

        /// <summary>
        /// An effect: its parameters, vertex attributes (name, VertexElementUsage, usage index), the
        /// varyings and the bodies of the two main functions. Parameters are used by name in the GLSL
        /// (macros on the constant registers); the texture is sampler ps_s0.
        /// </summary>
        private class Definition
        {
            public Parameter[] Parameters;
            /// <summary>
            /// Index tells apart attributes of the same usage, as ParticleEffect's corner (Position
            /// 0) and position (Position 1).
            /// </summary>
            public (string Name, byte Usage, byte Index)[] Attributes;
            /// <summary>
            /// The same varyings text goes into both shaders, so what the vertex shader writes is
            /// what the pixel shader reads.
            /// </summary>
            public string Varyings;
            public string Vertex;
            public string Pixel;
        }

        /// <summary>
        /// Usage codes written for each attribute; only the four these definitions use.
        /// </summary>
        private const byte Position = 0, Color = 1, TextureCoordinate = 2, Normal = 3;

        /// <summary>
        /// Keyed by the name Mgfx is asked for; the order of Parameters gives the parameter indices
        /// that constant-buffer members and the sampler refer to.
        /// </summary>
        private static readonly Dictionary<string, Definition> m_definitions = new Dictionary<string, Definition>
        {
            ["TextureColor2"] = new Definition
            {
                Parameters = new[]
                {
                    new Parameter("world", 4, 4, false), new Parameter("view", 4, 4, false),
                    new Parameter("projection", 4, 4, false), new Parameter("ambientColor", 1, 4, true, 1, 1, 1, 1),
                    new Parameter("modelTexture", 0, 0, true)
                },
                Attributes = new[] { ("position", Position, (byte)0), ("texcoord", TextureCoordinate, (byte)0) },
                Varyings = "varying vec4 v_texcoord;\n",
                Vertex = "gl_Position = position * world * view * projection;\n" +
                         "v_texcoord = texcoord;\n",
                Pixel = "gl_FragColor = texture2D(ps_s0, v_texcoord.xy) * ambientColor;\n",
            },
            ["TextureColorScrolling"] = new Definition
            {
                Parameters = new[]
                {
                    new Parameter("world", 4, 4, false), new Parameter("view", 4, 4, false),
                    new Parameter("projection", 4, 4, false), new Parameter("textureScrolling", 1, 2, false),
                    new Parameter("color", 1, 4, true, 1, 1, 1, 1), new Parameter("ambientColor", 1, 4, true, 1, 1, 1, 1),
                    new Parameter("modelTexture", 0, 0, true)
                },
                Attributes = new[] { ("position", Position, (byte)0), ("texcoord", TextureCoordinate, (byte)0) },
                Varyings = "varying vec4 v_texcoord;\n",
                Vertex = "gl_Position = position * world * view * projection;\n" +
                         "v_texcoord = vec4(texcoord.xy + textureScrolling, 0.0, 0.0);\n",
                Pixel = "gl_FragColor = texture2D(ps_s0, v_texcoord.xy) * color * ambientColor;\n",
            },
            // GPU particles (layout of Particles/ParticleVertex.cs): each vertex is a quad corner; the
            // billboard follows the particle's age.
            ["ParticleEffect"] = new Definition
            {
                Parameters = new[]
                {
                    new Parameter("View", 4, 4, false), new Parameter("Projection", 4, 4, false),
                    new Parameter("ViewportScale", 1, 2, false), new Parameter("CurrentTime", 1, 1, false),
                    new Parameter("Duration", 1, 1, false, 1), new Parameter("DurationRandomness", 1, 1, false),
                    new Parameter("Gravity", 1, 3, false), new Parameter("EndVelocity", 1, 1, false, 1),
                    new Parameter("MinColor", 1, 4, false, 1, 1, 1, 1), new Parameter("MaxColor", 1, 4, false, 1, 1, 1, 1),
                    new Parameter("RotateSpeed", 1, 2, false), new Parameter("StartSize", 1, 2, false),
                    new Parameter("EndSize", 1, 2, false), new Parameter("Texture", 0, 0, true)
                },
                Attributes = new[]
                {
                    ("corner", Position, (byte)0), ("position", Position, (byte)1), ("velocity", Normal, (byte)0),
                    ("random", Color, (byte)0), ("time", TextureCoordinate, (byte)0)
                },
                Varyings = "varying vec4 v_color;\nvarying vec4 v_texcoord;\n",
                Vertex = "float age = (CurrentTime - time.x) * (1.0 + random.x * DurationRandomness);\n" +
                         "float normalizedAge = clamp(age / Duration, 0.0, 1.0);\n" +
                         "float startVelocity = length(velocity.xyz);\n" +
                         "float endVelocity = startVelocity * EndVelocity;\n" +
                         "float travelled = startVelocity * normalizedAge + (endVelocity - startVelocity) * normalizedAge * normalizedAge / 2.0;\n" +
                         "vec3 p = position.xyz + Gravity * age * normalizedAge;\n" +
                         "if (startVelocity > 0.0) p += normalize(velocity.xyz) * travelled * Duration;\n" +
                         "mat4 projection = Projection;\n" +
                         "gl_Position = vec4(p, 1.0) * View * projection;\n" +
                         "float size = mix(mix(StartSize.x, StartSize.y, random.y), mix(EndSize.x, EndSize.y, random.y), normalizedAge) * projection[0][0];\n" +
                         "float rotation = mix(RotateSpeed.x, RotateSpeed.y, random.w) * age;\n" +
                         "float c = cos(rotation);\n" +
                         "float s = sin(rotation);\n" +
                         "gl_Position.xy += vec2(corner.x * c + corner.y * s, corner.y * c - corner.x * s) * size * ViewportScale;\n" +
                         "v_color = mix(MinColor, MaxColor, random.z);\n" +
                         "v_color.a *= normalizedAge * (1.0 - normalizedAge) * (1.0 - normalizedAge) * 6.7;\n" +
                         "v_texcoord = vec4((corner.xy + 1.0) / 2.0, 0.0, 0.0);\n",
                Pixel = "gl_FragColor = texture2D(ps_s0, v_texcoord.xy) * v_color;\n",
            },
        };

        /// <summary>
        /// The MGFX bytes of the named effect: header, constant buffers, the vertex and the pixel shader,
        /// parameters, one technique with one pass, and the closing signature.
        /// </summary>
        public static byte[] Mgfx(string _name)
        {
            // An unknown name throws ArgumentException instead of producing an effect.
            if (!m_definitions.TryGetValue(_name, out Definition effect))
            {
                throw new ArgumentException("no placeholder effect named '" + _name + "'");
            }

            // Each stage's parameters get consecutive vec4 registers in its own constant buffer.
            string[] buffers = { "vs_uniforms_vec4", "ps_uniforms_vec4" };
            // Per stage (0 vertex, 1 pixel, as in buffers), each entry pairs a parameter index
            // with its first register.
            List<(int Parameter, int Register)>[] members = { new List<(int, int)>(), new List<(int, int)>() };
            // Per stage, the #define lines that let the GLSL use the parameter names.
            StringBuilder[] macros = { new StringBuilder(), new StringBuilder() };
            // Index of the texture parameter; it becomes the sampler's parameter number.
            int texture = -1;
            for (int i = 0; i < effect.Parameters.Length; i++)
            {
                Parameter parameter = effect.Parameters[i];
                int stage = parameter.Pixel ? 1 : 0;
                // The texture gets no register and no macro; it reaches the shader through sampler
                // ps_s0.
                if (parameter.Rows == 0)
                {
                    texture = i;
                    continue;
                }
                // A parameter's register is the sum of the rows of the earlier ones in its stage,
                // so a matrix takes four registers and anything else one: in TextureColorScrolling
                // the vertex stage gets world 0, view 4, projection 8, textureScrolling 12, and
                // the pixel stage color 0, ambientColor 1.
                int register = 0;
                foreach (var member in members[stage])
                {
                    register += effect.Parameters[member.Parameter].Rows;
                }
                members[stage].Add((i, register));
                string first = buffers[stage] + "[" + register + "]";
                // A matrix is built from its four registers; a smaller value swizzles its first
                // Columns components, so textureScrolling becomes vs_uniforms_vec4[12].xy,
                // CurrentTime takes .x and a four-column value uses the whole register.
                string value = parameter.Rows == 4
                    ? "mat4(" + first + ", " + buffers[stage] + "[" + (register + 1) + "], " + buffers[stage] + "[" + (register + 2) + "], " + buffers[stage] + "[" + (register + 3) + "])"
                    : first + (parameter.Columns == 4 ? "" : "." + "xyz".Substring(0, parameter.Columns));
                macros[stage].Append("#define " + parameter.Name + " " + value + "\n");
            }

            // The body is written first because the header's key is a hash of it.
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            int[] bufferIndex = { -1, -1 };
            int bufferCount = 0;
            // Only stages with registers get a buffer: ParticleEffect puts everything but the
            // texture in the vertex stage, so it writes one buffer and its pixel shader keeps
            // index -1.
            for (int stage = 0; stage < 2; stage++)
            {
                if (members[stage].Count > 0)
                {
                    bufferIndex[stage] = bufferCount++;
                }
            }
            // The count comes first, then each buffer in stage order, so the indices handed out
            // above match the order written.
            w.Write(bufferCount);
            for (int stage = 0; stage < 2; stage++)
            {
                if (members[stage].Count == 0)
                {
                    continue;
                }
                // A buffer is its name, its size in bytes at 16 per register, and each member's
                // parameter index and byte offset; TextureColor2's vertex buffer is 192 bytes with
                // members at 0, 64 and 128.
                int registers = 0;
                // The same sum as the register search above, here over the whole stage.
                members[stage].ForEach(m => registers += effect.Parameters[m.Parameter].Rows);
                w.Write(buffers[stage]);
                w.Write((short)(registers * 16));
                w.Write(members[stage].Count);
                foreach (var member in members[stage])
                {
                    w.Write(member.Parameter);
                    w.Write((ushort)(member.Register * 16));
                }
                // The uniform array declaration goes ahead of the macros that index it, sized to
                // the stage's registers.
                macros[stage].Insert(0, "uniform vec4 " + buffers[stage] + "[" + registers + "];\n");
            }

            // The precision qualifiers apply only when compiled as OpenGL ES.
            const string header = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n";
            // posFixup is declared outside the constant buffers; the trailing lines of main read
            // it.
            StringBuilder vertex = new StringBuilder(header + "uniform vec4 posFixup;\n" + macros[0]);
            // Every attribute is declared as a vec4, so a vertex element with fewer components is
            // filled out by GL's defaults (0, 0, 0, 1), giving a three-float position w = 1.
            foreach (var attribute in effect.Attributes)
            {
                vertex.Append("attribute vec4 " + attribute.Name + ";\n");
            }
            // The last three lines turn Direct3D clip space into OpenGL's as MonoGame's own shaders do
            // (posFixup flips y when drawing into a render target).
            vertex.Append(effect.Varyings + "void main()\n{\n" + effect.Vertex +
                          "gl_Position.y = gl_Position.y * posFixup.y;\n" +
                          "gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
                          "gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
            // The pixel shader always declares ps_s0 and repeats the vertex shader's varyings.
            string pixel = header + macros[1] + "uniform sampler2D ps_s0;\n" + effect.Varyings + "void main()\n{\n" + effect.Pixel + "}\n";

            // Two shaders, vertex first, which the pass later refers to as 0 and 1.
            w.Write(2);
            for (int stage = 0; stage < 2; stage++)
            {
                // Each shader is a flag for vertex, then the length and ASCII bytes of its GLSL
                // source.
                byte[] code = Encoding.ASCII.GetBytes(stage == 0 ? vertex.ToString() : pixel);
                w.Write(stage == 0);
                w.Write(code.Length);
                w.Write(code);
                if (stage == 0)
                {
                    // The vertex shader has no samplers.
                    w.Write((byte)0);
                }
                else
                {
                    // One sampler: 2D, texture and sampler slot 0, with a state (wrap u/v/w, border colour,
                    // linear filter, anisotropy, max mip level, mip bias), then its name and parameter.
                    w.Write(new byte[] { 1, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 });
                    w.Write(4);
                    w.Write(0);
                    w.Write(0f);
                    w.Write("ps_s0");
                    // The sampler is tied to the texture parameter by that parameter's index.
                    w.Write((byte)texture);
                }
                // A shader lists the constant buffers it uses: none, or one, named by its index
                // among those written above.
                if (bufferIndex[stage] < 0)
                {
                    w.Write((byte)0);
                }
                else
                {
                    w.Write((byte)1);
                    w.Write((byte)bufferIndex[stage]);
                }
                // Attributes, each with name, usage and index, are listed only for the vertex
                // shader; the pixel shader writes a count of zero.
                w.Write((byte)(stage == 0 ? effect.Attributes.Length : 0));
                if (stage == 0)
                {
                    foreach (var attribute in effect.Attributes)
                    {
                        w.Write(attribute.Name);
                        w.Write(attribute.Usage);
                        w.Write(attribute.Index);
                        w.Write((short)0);
                    }
                }
            }

            // Parameters: class (0 scalar, 1 vector, 2 matrix, 3 object), type (3 single, 7 texture 2D),
            // name, semantic, annotations, rows, columns, elements, struct members, value.
            w.Write(effect.Parameters.Length);
            // Parameters are written in definition order, the index every earlier reference used.
            foreach (Parameter parameter in effect.Parameters)
            {
                // A 0x0 texture is an object, 4 rows a matrix, one column a scalar, anything else
                // a vector: Gravity 1x3 is a vector, CurrentTime 1x1 a scalar.
                int kind = parameter.Rows == 0 ? 3 : parameter.Rows == 4 ? 2 : parameter.Columns == 1 ? 0 : 1;
                w.Write((byte)kind);
                w.Write((byte)(kind == 3 ? 7 : 3));
                w.Write(parameter.Name);
                // An empty semantic and no annotations.
                w.Write("");
                w.Write(0);
                w.Write((byte)parameter.Rows);
                w.Write((byte)parameter.Columns);
                // No array elements and no struct members, then the starting floats: sixteen for a
                // matrix, none for the texture.
                w.Write(0);
                w.Write(0);
                foreach (float value in parameter.Value)
                {
                    w.Write(value);
                }
            }

            // One technique with one pass: vertex shader 0, pixel shader 1, no render states.
            w.Write(1);
            w.Write("Technique1");
            w.Write(0);
            w.Write(1);
            w.Write("Pass1");
            w.Write(0);
            w.Write(0);
            w.Write(1);
            w.Write(new byte[] { 0, 0, 0 });
            // The closing signature is the same value as the header's first int.
            w.Write(0x5846474D);

            // Header: "MGFX", version 10, profile 0 (OpenGL), and a key that MonoGame caches effects by.
            byte[] body = stream.ToArray();
            // FNV-1a over the body, with the 32-bit offset basis and prime; unchecked lets the
            // multiply wrap, and the same body always gives the same key.
            int key = unchecked((int)2166136261);
            foreach (byte b in body)
            {
                key = unchecked((key ^ b) * 16777619);
            }
            MemoryStream result = new MemoryStream();
            BinaryWriter r = new BinaryWriter(result);
            // The header goes in front of the finished body.
            r.Write(0x5846474D);
            r.Write((byte)10);
            r.Write((byte)0);
            r.Write(key);
            r.Write(body);
            return result.ToArray();
        }
    }
}
