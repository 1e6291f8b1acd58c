/*
 * Answers a single licensing question: whether mesh output is allowed.
 */
using System;


namespace Ralvirix.Environment.Services {
    public interface ILicenseService {
        bool IsMeshOutputAllowed();
    }
}
