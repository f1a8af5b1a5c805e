// Toolkit replacement (BGC.Parameters.Algorithms): the algorithms a task may choose. Nothing calls
// a member of one here: they are selectable types and nothing more.
namespace BGC.Parameters.Algorithms
{
    public interface IAlgorithm { }

    public interface IBinaryOutcomeAlgorithm : IAlgorithm { }
}

namespace BGC.Parameters.Algorithms.FixedPresentation
{
    public class FixedPresentationAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.SimpleStaircase
{
    public class SimpleStaircaseAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.StagedStaircase
{
    public class StagedStaircaseAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.Progressive
{
    public class ProgressiveAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.ConstantStimulus
{
    public class ConstantStimulusAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.AdaptiveScan
{
    public class AdaptiveScanAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.Scripted
{
    public class ScriptedAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }

    public class MultiParamScriptedAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}

namespace BGC.Parameters.Algorithms.BlockwiseStaircase
{
    public class BlockwiseStaircaseAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm { }
}
