using System;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Commands;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// NUnit 3 has no ExpectedException; this one passes a test only if it throws exactly the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExpectedExceptionAttribute : NUnitAttribute, IWrapTestMethod
    {
        private readonly Type _expectedType;

        public ExpectedExceptionAttribute(Type expectedType)
        {
            _expectedType = expectedType;
        }

        /// <summary>
        /// Wraps the test method's command in one that checks the thrown exception.
        /// </summary>
        public TestCommand Wrap(TestCommand command)
        {
            return new ExpectedExceptionCommand(command, _expectedType);
        }

        /// <summary>
        /// Runs the test method and turns its exception, or the lack of one, into the result.
        /// </summary>
        private class ExpectedExceptionCommand : DelegatingTestCommand
        {
            private readonly Type _expectedType;

            public ExpectedExceptionCommand(TestCommand innerCommand, Type expectedType)
                : base(innerCommand)
            {
                _expectedType = expectedType;
            }

            public override TestResult Execute(TestExecutionContext context)
            {
                Exception thrown = null;
                try
                {
                    innerCommand.Execute(context);
                }
                catch (Exception ex)
                {
                    // NUnit 3.7.1 rethrows the test method's exception wrapped in an NUnitException.
                    thrown = ex is NUnitException && ex.InnerException != null ? ex.InnerException : ex;
                }

                TestResult result = context.CurrentResult;
                if (thrown == null)
                {
                    result.SetResult(ResultState.Failure, "Expected " + _expectedType.Name + " but no exception was thrown");
                }
                else if (thrown.GetType() == _expectedType)
                {
                    result.SetResult(ResultState.Success);
                }
                else if (thrown is ResultStateException)
                {
                    result.RecordException(thrown);
                }
                else
                {
                    result.SetResult(ResultState.Failure, "Expected " + _expectedType.Name + " but got " + thrown.GetType().Name + ": " + thrown.Message, thrown.StackTrace);
                }

                return result;
            }
        }
    }
}
