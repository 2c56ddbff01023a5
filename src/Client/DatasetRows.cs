using System.Collections.Generic;
using OBRIRIO.WEB.Shared.Models;

namespace OBRIRIO.Client
{
    /// <summary>
    /// Rows of a data set as the server returns them, and how many rows match in all.
    /// </summary>
    public class DatasetRows
    {
        public List<DataRecord> Rows { get; set; }

        public int Count { get; set; }
    }
}
