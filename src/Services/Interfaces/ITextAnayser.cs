namespace TelraRo.Services.Interfaces
{
    public interface ITextAnayser
    {
        string AnalyseCaption(string caption);
    }
}
