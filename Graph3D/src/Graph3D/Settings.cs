/*
 * Holds the app's persisted user settings as one lazily loaded shared instance: axis ranges and
 * steps, a list of saved functions, the last F, G and H functions, angle unit, rotation state, app
 * mode, and per-surface solid, grid and caption opacities, plus the AppMode and RotationState
 * enums they use. Current loads them once from an XML file in isolated storage and falls back to
 * built-in defaults when the file is missing or cannot be read. Save writes the whole object back
 * with XmlSerializer, so its public fields form the file's format. SaveAsync runs the same write
 * on a background task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Xml.Serialization;
using xFunc.Maths.Expressions;

namespace Graph3D
{
    public enum AppMode
    {
        Calculate,
        Visualize
    }

    public enum RotationState
    {
        Paused,
        Running
    }

    public class Settings
    {
        /// <summary>
        /// Load only looks for this exact name, so renaming it leaves any file saved under the old
        /// name unread and defaults are used.
        /// </summary>
        static string filename = "settings19.xml";

        /// <summary>
        /// Default opacities for solid surfaces, wireframe grids and captions, applied to all three
        /// surfaces by Default.
        /// </summary>
        public const float DEFAULT_SOLID_ALPHA = 0.3f;
        public const float DEFAULT_WIRE_ALPHA = 0.7f;
        public const float DEFAULT_CAPTION_ALPHA = 0.45f;

        public bool AutoRange;

        public int RangeX;
        public int RangeY;
        public int RangeZ;

        public float XStep;
        public float YStep;

        public List<Function> Functions;

        public AngleMeasurement AngleMeasurement;
        public Function LastFunctionF;
        public Function LastFunctionG;
        public Function LastFunctionH;
        public RotationState RotationState;
        public AppMode AppMode;

        public float SolidAlphaF;
        public float GridAlphaF;
        public float SolidAlphaG;
        public float GridAlphaG;
        public float SolidAlphaH;
        public float GridAlphaH;
        public float CaptionAlpha;

        private static Settings current;
        /// <summary>
        /// Loads on first access and returns the same instance afterwards; edits made to it are
        /// written to disk only when Save or SaveAsync is called.
        /// </summary>
        public static Settings Current
        {
            get
            {
                if (current == null)
                {
                    current = Load();
                }
                return current;
            }
        }

        /// <summary>
        /// Builds a new instance on every access, so each caller gets its own Functions list rather
        /// than a shared one.
        /// </summary>
        private static Settings Default
        {
            get
            {
                return new Settings()
                {
                    Functions = new List<Function>(new Function[] {
                        Function.DNA,
                        Function.Sphere,
                        Function.Sample4,
                        Function.Sample5,
                        Function.Sample6,
                        Function.Sample7,
                        Function.DampedOsc,
                        Function.Beautiful,
                        Function.MyFavorite,
                        Function.Spectacular,
                        Function.SinXPlusCosY,
                        Function.Sample1,
                        Function.Sample2
                    }),
                    AngleMeasurement = AngleMeasurement.Radian,
                    LastFunctionF = Function.SinXPlusCosY,
                    LastFunctionG = null,
                    LastFunctionH = null,
                    RotationState = Graph3D.RotationState.Running,
                    CaptionAlpha = DEFAULT_CAPTION_ALPHA,
                    GridAlphaF = DEFAULT_WIRE_ALPHA,
                    GridAlphaG = DEFAULT_WIRE_ALPHA,
                    GridAlphaH = DEFAULT_WIRE_ALPHA,
                    SolidAlphaF = DEFAULT_SOLID_ALPHA,
                    SolidAlphaG = DEFAULT_SOLID_ALPHA,
                    SolidAlphaH = DEFAULT_SOLID_ALPHA,
                    AppMode = AppMode.Visualize,
                    RangeX = 5,
                    RangeY = 5,
                    RangeZ = 10,
                    AutoRange = true
                };
            }
        }

        public void Save()
        {
            // FileMode.Create truncates any existing file, so each save replaces the whole
            // document rather than appending.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = store.OpenFile(filename, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    serializer.Serialize(stream, this);
                }
            }
        }

        /// <summary>
        /// The started task is neither returned nor awaited, so callers cannot tell when the write
        /// finishes or whether Save threw.
        /// </summary>
        public void SaveAsync()
        {
            Task.Factory.StartNew(() => { Save(); });
        }

        /// <summary>
        /// Any exception while opening or deserializing is printed to the console and swallowed,
        /// and the defaults are returned instead.
        /// </summary>
        private static Settings Load()
        {
            Settings defaultSettings = Default;

            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(filename))
                    {
                        using (var isoStream = new IsolatedStorageFileStream(filename, FileMode.Open, store))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                            // Fields missing from the XML keep what the parameterless constructor
                            // gives them (zero, false or null), not the values from Default.
                            return (Settings)serializer.Deserialize(isoStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return defaultSettings;
        }
    }
}
