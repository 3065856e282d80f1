// Placeholder art generator: writes blank placeholder .xnb files for the art that the first commit
// does not hold (flat grey textures, grey boxes, silence, a silent song, plain effects, and the
// stand-ins' skinned models, video and avatar clips). It reads assets.tsv and data-assets.tsv from
// beside this program (a row of data-assets.tsv replaces the row of assets.tsv with the same asset
// name) and writes one .xnb per row into the folder given as its argument, the game's output
// Content folder. Row: Type<TAB>asset name<TAB>args; lines starting with # are comments.
using System;
using System.Collections.Generic;
using System.IO;

namespace PlaceholderContent
{
    /// <summary>
    /// Reads the lists and hands each row to the writer of its kind.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PlaceholderContent <output Content folder>");
                return 1;
            }

            Dictionary<string, string[]> rows = new Dictionary<string, string[]>();
            ReadList(Path.Combine(AppContext.BaseDirectory, "assets.tsv"), rows);
            ReadList(Path.Combine(AppContext.BaseDirectory, "data-assets.tsv"), rows);

            foreach (string[] row in rows.Values)
            {
                string type = row[0];
                string asset = row[1];
                string arguments = row.Length > 2 ? row[2].Trim() : "";
                string path = Path.Combine(args[0], asset) + ".xnb";
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                switch (type)
                {
                    case "Texture2D": Writers.Texture(path, arguments); break;
                    case "Model": Writers.Model(path, arguments); break;
                    case "CollisionModel": Writers.CollisionModel(path, arguments); break;
                    case "SkinnedModel": Writers.SkinnedModel(path); break;
                    case "SoundEffect": Writers.SoundEffect(path); break;
                    case "Song": Writers.Song(path); break;
                    case "Effect": Writers.Effect(path, arguments == "" ? Path.GetFileName(asset) : arguments); break;
                    case "Video": Writers.Video(path); break;
                    case "AvatarAnimation": Writers.AvatarAnimation(path); break;
                    default:
                        Console.Error.WriteLine("PlaceholderContent: unknown type '" + type + "' for " + asset);
                        return 1;
                }
            }

            Console.WriteLine("PlaceholderContent: " + rows.Count + " placeholder assets in " + args[0]);
            return 0;
        }

        /// <summary>
        /// Adds the rows of a list file (if there is one), replacing earlier rows of the same asset name.
        /// </summary>
        private static void ReadList(string _file, Dictionary<string, string[]> _rows)
        {
            if (!File.Exists(_file))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(_file))
            {
                if (line.Trim() == "" || line.StartsWith("#"))
                {
                    continue;
                }

                string[] row = line.Split('\t');
                if (row.Length < 2)
                {
                    throw new FormatException(_file + ": not a Type<TAB>asset row: " + line);
                }
                _rows[row[1]] = row;
            }
        }
    }
}
