using System.Net;

namespace ZalroLin.Updater
{
    /// <summary>
    /// Il form implementa il download del file con il supporto alle proxy
    /// </summary>
    public interface IFormDownloadSupport
    {
        /// <summary>
        /// Avvia il download del file sourceFile in destFile.
        /// </summary>
        /// <param name="sourceFile">Percorso locale o remoto del file</param>
        /// <param name="destFile">Percorso del file da scaricare</param>
        /// <param name="downloadTimeout">Timeout del download</param>
        /// <param name="wProxy">Oggetto WebProxy</param>
        /// <param name="withTimeStamp"></param>
        /// <returns></returns>
        bool StartDownload(string sourceFile, string destFile, int downloadTimeout, WebProxy wProxy, bool withTimeStamp);
    }
}
