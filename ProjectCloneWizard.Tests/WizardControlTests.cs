/*
 * Declares an empty NUnit fixture for the wizard control, so it runs no tests.
 */
using NUnit.Framework;

namespace ProjectCloneWizard.Tests
{
    [TestFixture]
    public class WizardControlTests
    {
    }
}
