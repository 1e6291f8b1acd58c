/*
 * A named model that adds nothing to what it inherits.
 */
namespace Ralvirix.Environment.Models
{
    public class Job
        : NamedBase
    {
        public Job()
        {
        }

    }
}
