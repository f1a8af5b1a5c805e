using System.Collections.Generic;

namespace Stimuli.Transforms
{
    /// <summary>
    /// The transforms of a stimulus, in the order they apply.
    /// </summary>
    public class TransformCollection
    {
        public List<TransformBase> Transforms { get; set; }
    }
}
