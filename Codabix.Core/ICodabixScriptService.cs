/*
 * Script store contract with query, create, update and delete by long id, plus length caps.
 */
using System;
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixScriptService : ICodabixService
    {
        public const int MaxScriptNameLength = 200;
        public const int MaxScriptDescriptionNameLength = 1000;
        /// <summary>
        /// Caps: 200 for names, 1000 for descriptions and 1000000 for content.
        /// </summary>
        public const int MaxScriptContentLength = 1000000;

        IEnumerable<ICodabixScript> GetScripts(Boolean includeSourceScript, Int64? queryScriptId = null);
        Int64 CreateScript(CodabixScriptStructure scriptStructure);
        void UpdateScript(Int64 id, CodabixScriptStructure scriptStructure);
        void DeleteScript(Int64 id);
    }
}
