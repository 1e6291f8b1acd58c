/*
 * Lets an object expose a readable and settable Model of type T.
 */
using System;

namespace Ralvirix.Environment.Mvvm {
    public interface IExposesModel<T> {
        T Model { get; set; }
    }
}
