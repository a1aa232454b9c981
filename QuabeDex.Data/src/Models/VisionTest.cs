using QuabeDex.Common.Enums;
using System.Collections.Generic;
using System.Linq;

namespace QuabeDex.Data.Models
{
    /// <summary>
    /// One run of the vision tests: a single test or all of them in turn. Not sent anywhere; it
    /// lives while the test screens pass it on.
    /// </summary>
    public class VisionTest
    {
        public bool IsAllTest { get; set; }
        /// <summary>
        /// One entry per test, in the order they are taken.
        /// </summary>
        public List<Result> Result { get; set; }
        /// <summary>
        /// The test being taken now.
        /// </summary>
        public Result Current { get; set; }

        /// <summary>
        /// True when every test was answered right with both eyes.
        /// </summary>
        public bool IsSuccess() => Result.All(x => x.Eye.Left.IsSuccess && x.Eye.Right.IsSuccess);

        /// <summary>
        /// Each test's outcome per eye, in test order: an eye answered wrong has a problem.
        /// </summary>
        public IEnumerable<(bool LeftEyeHasProblem, bool RightEyeHasProblem)> ToEyeResults() =>
            Result.Select(x => (!x.Eye.Left.IsSuccess, !x.Eye.Right.IsSuccess));
    }

    /// <summary>
    /// One test's expected answer and the answers given; a test that is not per eye (IsBothEye) is
    /// answered once for both eyes against its own ActualAnswer.
    /// </summary>
    public class Result
    {
        public TestType TestType { get; set; }
        public string Title { get; set; }
        public bool IsBothEye { get; set; }
        public string ActualAnswer { get; set; }
        public bool IsPassed { get; set; }
        public Eye Eye { get; set; }
    }

    public class Eye
    {
        public Answer Left { get; set; }
        public Answer Right { get; set; }
    }

    /// <summary>
    /// ActualAnswer is the right answer; once given (IsPassed), UserAnswer is what was chosen and
    /// IsSuccess whether it matched.
    /// </summary>
    public class Answer
    {
        public string ActualAnswer { get; set; }
        public string UserAnswer { get; set; }
        public bool IsPassed { get; set; }
        public bool IsSuccess { get; set; }
    }
}
