/*
 * Marks a model that exposes a read-only Job through JobPrint.
 */
using System;

namespace Ralvirix.Environment.Models {
    public interface IManufacturable {
        Job JobPrint { get; }
    }
}
