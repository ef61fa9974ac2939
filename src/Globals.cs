using System;

namespace Renderers
{
    /// <summary>
    /// Globals, primarily used for setting up renderer information 
    /// that can be queried.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Author of renderers.
        /// </summary>
        public static string Author = "Belrovel Software";

        /// <summary>
        /// Version.
        /// </summary>
        public static string Version = "1.0";        
    }
}
