/*
 * Parses four invariant-culture arguments, round-trips an application settings object through a
 * temporary XML file with a data contract serializer, then builds MEA settings from the first
 * available material and prints each energy level. Control runs straight through: bad arguments
 * exit early with code 2, the write stream must be closed before the file is reopened for reading,
 * and 0 is returned after the levels are printed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Plugin.SEM.Model.Project;
using Plugin.SEM.Model.Project.DataContractResolvers;
using Plugin.SEM.Model.Project.Material;

namespace Example
{
    /// <summary>
    /// Saves and loads application settings, then builds an MEA level stack, as a caller of the
    /// library would.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Invariant culture makes "1.5" parse the same on any machine locale; a negative level
            // count is rejected along with unparsable text.
            if (args.Length != 4
                || !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int settlingTime)
                || !double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double startEnergy)
                || !double.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double spacing)
                || !int.TryParse(args[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int levelCount)
                || levelCount < 0)
            {
                Console.Error.WriteLine("usage: Example <stage settling time ms> <start energy V> <spacing m> <level count>");
                // Exit code 2 marks a usage error, distinct from the 0 returned on success.
                return 2;
            }

            // One serializer instance with the known project types and the resolver is used for
            // both the write and the read, so both sides resolve types the same way.
            var serializer = new DataContractSerializer(typeof(SemAppSettings), new DataContractSerializerSettings
            {
                KnownTypes = SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Model.Project"),
                DataContractResolver = new SemDataContractResolver()
            });
            var settings = new SemAppSettings();
            // Only the settling time differs from defaults, so the value printed after loading
            // shows whether the round trip kept it.
            settings.Stage.SettlingTime_ms = settlingTime;
            string file = Path.Combine(Path.GetTempPath(), "SemAppSettings.xml");
            // File.Create overwrites an earlier file at this path; disposing the stream flushes it
            // before the read below.
            using (var stream = File.Create(file))
            {
                serializer.WriteObject(stream, settings);
            }

            SemAppSettings loaded;
            using (var stream = File.OpenRead(file))
            {
                // ReadObject returns object; the cast holds because the file was just written from
                // a SemAppSettings.
                loaded = (SemAppSettings)serializer.ReadObject(stream);
            }
            Console.WriteLine($"Saved {file}; loaded stage settling time: {loaded.Stage.SettlingTime_ms} ms");

            // First throws InvalidOperationException when no material is available.
            var material = MaterialManager.Get.GetAvailableMaterials().First();
            // Initializer assignments run in written order, so Material is set before the energy,
            // spacing and level count.
            var mea = new SemMeaSettings
            {
                Material = material,
                StartingEnergy = startEnergy,
                OpticalSpacing = spacing,
                NumberOfEnergyLevels = levelCount
            };
            Console.WriteLine($"Material: {material}");
            int index = 0;
            foreach (var level in mea.EnergyLevels)
            {
                Console.WriteLine($"Level {index++}: depth {level.Depth}, landing energy {level.BeamHighVoltage}");
            }
            Console.WriteLine($"Reference index: {mea.ReferenceEnergyIndex}");
            return 0;
        }
    }
}
