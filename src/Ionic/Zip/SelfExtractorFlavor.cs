/*
 * Chooses between a console and a Windows Forms application kind.
 */
namespace Ionic.Zip
{
    public enum SelfExtractorFlavor
    {
        ConsoleApplication,
        WinFormsApplication
    }
}
