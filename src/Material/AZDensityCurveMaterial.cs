using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project.Material
{
    /// <inheritdoc cref="IMaterialAZDensityCurve" />
    [DataContract(IsReference = true)]
    [Serializable]
    public class AZDensityCurveMaterial : SerializableBase, IMaterialAZDensityCurve
    {
        /// <summary>
        /// The identifier of the material
        /// </summary>
        public string ID
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// The (display) name of the material
        /// </summary>
        public string Name
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.DefaultFirstSliceDepth" />
        public double DefaultFirstSliceDepth
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.DefaultLastSliceDepth" />
        public double DefaultLastSliceDepth
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.DefaultSliceThickness" />
        public double DefaultSliceThickness
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.MinimumSliceDepth" />
        public double MinimumSliceDepth
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.MaximumSliceDepth" />
        public double MaximumSliceDepth
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.MinimumSliceThickness" />
        public double MinimumSliceThickness
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets or sets parameter for density calculation. 
        /// </summary>
        public double A
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets or sets parameter for density calculation. 
        /// </summary>
        public double Z
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets or sets parameter for density calculation. 
        /// </summary>
        public double Density
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets or sets parameter for depth calculation. 
        /// </summary>
        public double A1
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets or sets parameter for depth calculation. 
        /// </summary>
        public double A2
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Gets or sets parameter for depth calculation. 
        /// </summary>
        public double A3
        {
            get => Get<double>();
            private set => Set(value);
        }

        /// <summary>
        /// Creates a new instance of AZDensityCurveMaterial.
        /// </summary>
        /// <param name="iD">The id of the material.</param>
        /// <param name="name">The (display) name of the material.</param>
        /// <param name="defaultFirstSliceDepth">The default first slice depth, in [m].</param>
        /// <param name="defaultLastSliceDepth">The default last slice depth, in [m].</param>
        /// <param name="defaultSliceThickness">The default slice thickness, in [m].</param>
        /// <param name="minimumSliceDepth">The minimum slice depth, in [m]</param>
        /// <param name="maximumSliceDepth">The maximum slice depth, in [m]</param>
        /// <param name="minimumSliceThickness">The minimum slice thickness, in [m]</param>
        /// <param name="a">Parameters for the Z-related dosage calculations.</param>
        /// <param name="z">Parameters for the Z-related dosage calculations.</param>
        /// <param name="density">Parameters for the Z-related dosage calculations.</param>
        /// <param name="a1">Parameters for the Dz-related dosage calculations.</param>
        /// <param name="a2">Parameters for the Dz-related dosage calculations.</param>
        /// <param name="a3">Parameters for the Dz-related dosage calculations.</param>
        public AZDensityCurveMaterial(string iD, string name, double defaultFirstSliceDepth, double defaultLastSliceDepth,
            double defaultSliceThickness, double minimumSliceDepth, double maximumSliceDepth, double minimumSliceThickness,
            double a, double z, double density, double a1, double a2, double a3)
        {
            // All properties have private setters, so these values are set only here or by
            // deserialization.
            ID = iD;
            Name = name;
            DefaultFirstSliceDepth = defaultFirstSliceDepth;
            DefaultLastSliceDepth = defaultLastSliceDepth;
            DefaultSliceThickness = defaultSliceThickness;
            MinimumSliceDepth = minimumSliceDepth;
            MaximumSliceDepth = maximumSliceDepth;
            MinimumSliceThickness = minimumSliceThickness;
            A = a;
            Z = z;
            Density = density;
            A1 = a1;
            A2 = a2;
            A3 = a3;
        }

        /// <inheritdoc cref="IMaterial.Type" />
        public MaterialType Type
        {
            get
            {
                // The type is fixed by the class and not stored, so it is not part of the
                // serialized state.
                return MaterialType.AZDensityCurve;
            }
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.GetDepth" />
        public double GetDepth(double landingEnergy)
        {
            // Depth grows as the power A2 of the energy scaled down by 1000, e.g. with A2 = 1.67
            // doubling the energy multiplies the depth by about 3.2; the unit of landingEnergy is
            // not fixed here.
            return (A1 * (A * Math.Pow(landingEnergy / 1000.0, A2))) / (Math.Pow(Z, A3) * (Density));
        }

        /// <inheritdoc cref="IMaterialAZDensityCurve.GetLandingEnergy" />
        public double GetLandingEnergy(double depth)
        {
            // The prefactor is GetDepth's: depth equals prefactor times (energy / 1000) raised to
            // A2, so this method is its inverse.
            double prefactor = A1 * A / (Density * Math.Pow(Z, A3));
            // Density, Z to the power A3 or A1 * A being zero gives infinity or NaN; a negative
            // ratio gives NaN for fractional 1 / A2.
            double ratio = depth / prefactor;
            // Round trip example: with prefactor = 2 and A2 = 2, a depth of 8 gives ratio = 4 and
            // an energy of 1000 * 4^0.5 = 2000.
            return 1000.0 * Math.Pow(ratio, 1.0 / A2);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>The material name</returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
