/*
 * Points the viewer at its schemas, view config and names map, all kept in a Schemas folder under
 * the program's base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sage.PL.JPK_SF.Interfaces.Repositories;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    /// <summary>
    /// The Schemas folder beside the program.
    /// </summary>
    public class JPK_V7SchemaRepository : IJPK_SFSchemaRepository
    {
        private static readonly string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas");

        /// <summary>
        /// The folder is listed afresh on every access, and a missing folder makes this throw
        /// DirectoryNotFoundException.
        /// </summary>
        public IEnumerable<string> SchemaFiles => Directory.GetFiles(folder, "*.xsd");
        public string ViewConfigFile => Path.Combine(folder, "JPK_V7.ViewConfig.xml");
        public string NamesMapFile => Path.Combine(folder, "JPK_V7.NamesMap.xml");
    }
}
