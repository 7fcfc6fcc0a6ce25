using Plugin.SEM.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.SEM.Model.Project.TilesetSettings
{
    /// <summary>
    /// Provides helpers for Tileset setup.
    /// </summary>
    public static class TilesetHelpers
    {
        /// <summary>
        /// Helper to validate string vs MinMaxString
        /// </summary>
        /// <param name="values">user input a String e.g. "1,2,3"</param>
        /// <param name="numbers">resolved String to int</param>
        /// <param name="min">min. allowed value, use uint.MinValue, if no constraint is present</param>
        /// <param name="max">max. allowed value, user uint.MaxValue, if no constraint is present</param>
        /// <returns>true, valid. false, wrongly formatted or out of range</returns>
        private static bool validate(string values, out int[] numbers, uint min, uint max)
        {
            // treat null as empty string, so that the validation will pass successfully,
            // otherwise, out of index exception will be thrown, when try to update the corresponding value
            if (values == null)
            {
                // After this, a null input behaves like an empty string: a single empty element
                // that fails int parsing, so validation returns false.
                values = "";
            }

            // Concerning the white space see also ticket 'B-85406, Empty String values in NumberOfFramesString are erroneously treated as 0'.
            // Provide a welcome and tolerant behavior for user mistyping of values.
            // On setup of an SEM Image the passed NumberOfFramesString
            // is assigned if values pass validation. The SEM then will fail on ill formatted frame collection
            // order string!
            values = values.Trim();

            // An input with no commas gives one element; empty entries such as "1,,2" fail parsing
            // and make the whole input invalid.
            string[] sNumbers = values.Split(new char[] { ',' });
            numbers = new int[sNumbers.Length];

            // valid state, when all sNumbers can be parsed into int-values and are
            // within the range of min-max
            bool bValid = true;
            for (int j = 0; j < sNumbers.Length; j++)
            {
                int d = 0;
                if (!int.TryParse(sNumbers[j].Trim(), out d))
                {
                    bValid = false;
                    // Stops at the first bad entry; numbers then holds zeros from that position
                    // onward and must not be used.
                    break;
                }

                // Comparison happens after widening int and uint to long, so negative values fail
                // any min above zero instead of wrapping.
                if (d < min || d > max)
                {
                    bValid = false;
                    break;
                }

                numbers[j] = d;
            }
            return bValid;
        }

        /// <summary>
        /// Setter for Number of Frames for each Energy Level from comma-separated string.
        /// This method has also a side effect: It changes the count of items in EnergyLevels.
        /// </summary>
        /// <param name="sValues">Arbitrary String e.g. "1,2,3"</param>
        /// <param name="semMeaSettings"></param>
        /// <param name="framesMin"></param>
        /// <param name="framsMax"></param>
        /// <returns>true, valid. false, wrongly formatted or out of range</returns>
        public static bool UpdateNumberOfFramesFromString(string sValues, ISemMeaSettingsCheckableNoExtDep semMeaSettings, uint framesMin, uint framsMax)
        {
            int[] numbers;
            bool valid = validate(sValues, out numbers, framesMin, framsMax);
            if (valid)
            {
                // if the user didn't define an Energylevel in getter/setter EnergyLevels
                // the entries in EnergyList will be set to default (0) during initialization.
                // So minimum the first item to default should be present!
                if (semMeaSettings.NumberOfUsedEnergyLevels > 0)
                {
                    //fill Energylevels
                    foreach (var energyLevel in semMeaSettings.UsedEnergyLevels)
                    {
                        // IndexOf finds the first equal element, so the position is only right
                        // while each energy level object appears once in the list.
                        int order = semMeaSettings.UsedEnergyLevels.ToList().IndexOf(energyLevel);
                        if (order >= numbers.Length)
                        {
                            // Input shorter than the level list repeats its last value, e.g. "4,2"
                            // over three levels gives 4, 2, 2.
                            order = numbers.Length - 1; // last element
                        }
                        // validate always yields at least one number when it returns true, so
                        // numbers.Length - 1 is never negative here.
                        energyLevel.NumberOfFrames = numbers[order];
                    }
                }
                else // Energylevels empty
                {
                    // ReferenceNumberOfFrames is used for all energies,
                    // therefore set only the first item to be conform with priorly behavior.
                    semMeaSettings.ReferenceNumberOfFrames = numbers.First();
                }
            }
            return valid;
        }

        /// <summary>
        /// Gerate comma-separated List of Number of Frames.
        /// </summary>
        /// <param name="energyLevels">List of all EnergyLevels.</param>
        /// <returns>String e.g. "1,2,3"</returns>
        public static string GenerateNumberOfFramesStringFromEnergyLevels(IEnumerable<ISemMeaEnergyLevelNoExtDep> energyLevels)
        {
            var sResult = "";

            // for count == 0 always return string of 1
            if (energyLevels.Any() == false) return "1";

            // get first element of the trailing run of equal values
            List<int> numberOfFramesList = new List<int>();
            foreach (ISemMeaEnergyLevelNoExtDep item in energyLevels)
            {
                numberOfFramesList.Add(item.NumberOfFrames);
            }

            // A single entry skips the trimming below and is always written out.
            int lastElement = numberOfFramesList.Count - 1;
            if (lastElement > 0)
            {
                int lastValue = numberOfFramesList[lastElement];
                for (; lastElement >= 0; lastElement--) // search iteratively equal elements 
                {
                    // If all values are equal the loop runs to -1, and the increment restores
                    // index 0, so one value is written.
                    if (numberOfFramesList[lastElement] != lastValue) break; // ignore not equal elements by + 1, now move the lastElement to element, which is not equal or out of range index of list, so that less elements remains after else `break` statement,
                }
                // Trailing equal values are collapsed to their first occurrence, e.g. 4,2,2,2
                // gives lastElement 1 and the string "4,2"; the reverse of how
                // UpdateNumberOfFramesFromString repeats the last value.
                lastElement++;
            }

            // write string  from 0 until lastElementNo
            for (int index = 0; index <= lastElement; index++)
            {
                if (index > 0)
                {
                    sResult += ",";
                }
                int value = numberOfFramesList[index];
                // A zero frame count is written as an empty slot, e.g. 3,0,5 becomes "3,,5", which
                // validate rejects when read back.
                if (value != 0)
                {
                    sResult += string.Format("{0}", value);
                }
            }

            return sResult;
        }
    }
}
