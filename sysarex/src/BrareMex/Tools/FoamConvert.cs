using System;

namespace BrareMex.Tools
{
    public  class FoamConvert
    {
        // =======================================================================
        // ostypes.h und tractval.h
        // =======================================================================
        /// <summary>
        /// Definition eines Strings mit c syntax-crypt() (seit V6: Basis64 codiert)
        /// </summary>
        public const string PreambleSTRINGCRYPT = "#CC1#";

        /// <summary>
        /// Definition eines unverschlüsselten bin strings als basis64 Codierung
        /// </summary>
        public const string PreambleBIN = "#CC2#";

        /// <summary>
        /// Definition eines zu entschlüsselnden (basis64 codierten) bin strings
        /// </summary>
        public const string PreambleBINCRYPT = "#CC3#";

        /// <summary>
        /// Definition eines unverschlüsselten Readme Files - Inhalte wird per basis64 codiert
        /// </summary>
        public const string PreambleFILE = "#CC4#";

        /// <summary>
        /// Definition einer REGISTRY-Nummer vom Typ long long
        /// </summary>
        public const string PreambleLONGLONG = "#CC5#";

        /// <summary>
        /// Definition einer REGISTRY-Nummer vom Typ unsigned long long
        /// </summary>
        public const string PreambleULONGLONG = "#CC6#";

        // =======================================================================
        // CreateFoamBin
        // =======================================================================
        public static string CreateFoamBin(String filepath)
        {
            try
            {
                return (Convert.ToBase64String(System.IO.File.ReadAllBytes(filepath))).Insert(0, PreambleBIN);
            }
            catch
            {
                return "";
            }

        }

    }


 

}
