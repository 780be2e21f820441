/*
 * Loads the program's libraries from resources embedded in the executable, then starts the WPF
 * application. Main hooks the runtime's assembly-resolve event before the App object exists, and
 * OnResolveAssembly answers each failed lookup from the manifest resources. Results go into a
 * shared static cache, including misses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace UpdaterApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Cache of resolve results, keyed by resource name such as "ru-RU\Name.dll". A null value
        /// records that no resource exists, so that name is never looked up again.
        /// </summary>
        private static Dictionary<string, Assembly> assembliesDictionary = new Dictionary<string, Assembly>();

        [STAThread]
        public static void Main()
        {
            // Registered before App is constructed, so assemblies needed by App and its XAML can
            // already be served from embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            //Этот метод обработки делает так, что бы все dll библиотеки можно было внедрить в EXE файл

            AssemblyName assemblyName = new AssemblyName(args.Name);
            Assembly asm = Assembly.GetExecutingAssembly();
            var assemblyFullName = $"{assemblyName.Name}.dll";
            // Satellite resource assemblies carry a culture. For culture ru-RU and name
            // "X.resources", the key becomes "ru-RU\X.resources.dll". A neutral culture keeps the
            // plain "X.dll".
            if (assemblyName.CultureInfo != null && !assemblyName.CultureInfo.Equals(System.Globalization.CultureInfo.InvariantCulture))
            {
                assemblyFullName = $"{assemblyName.CultureInfo}\\{assemblyFullName}";
            }
            if (!assembliesDictionary.ContainsKey(assemblyFullName))
            {
                using (Stream stream = asm.GetManifestResourceStream(assemblyFullName))
                {
                    if (stream != null)
                    {
                        // The buffer is sized from the stream length, so the whole embedded file
                        // is read into memory before loading.
                        byte[] rawData = new byte[stream.Length];
                        stream.Read(rawData, 0, rawData.Length);

                        // Попытаться также загрузить файл PDB (если включен для ресурса в файле Visual Studio .csproj)
                        using (Stream streamPDB = asm.GetManifestResourceStream(Path.ChangeExtension(assemblyFullName, "pdb")))
                        {
                            // A resource with the same name and a .pdb extension is optional. When
                            // present, symbols are loaded alongside the assembly.
                            if (streamPDB != null)
                            {
                                byte[] pdbRawData = new byte[streamPDB.Length];
                                streamPDB.Read(pdbRawData, 0, pdbRawData.Length);

                                Assembly assemblyPlusPDB = Assembly.Load(rawData, pdbRawData);
                                assembliesDictionary.Add(assemblyFullName, assemblyPlusPDB);

                                return assemblyPlusPDB;
                            }
                        }
                        assembliesDictionary.Add(assemblyFullName, Assembly.Load(rawData));
                    }
                    else
                        assembliesDictionary.Add(assemblyFullName, null);
                }
            }
            // Returns the cached assembly, or null for a known miss. Null lets the runtime
            // continue with its normal failure handling.
            return assembliesDictionary[assemblyFullName];
        }
    }
}
