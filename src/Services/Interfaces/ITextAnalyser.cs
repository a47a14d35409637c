/*
 * Contract for turning a caption into display text; TextAnalyser produces HTML links.
 */
namespace TelraRo.Services.Interfaces
{
    public interface ITextAnalyser
    {
        string AnalyseCaption(string caption);
    }
}
