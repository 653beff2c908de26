using System;
using System.IO;
using Pilot.Xps.Domain.Labels;

namespace Pilot.Xps.Domain.Render
{
    internal interface IBarCodeCreator
    {
        /// <summary>
        /// Генерирует линию штриход как Path для вброски в XPS
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="pageSize"></param>
        /// <returns>Path данного штриход-кода, путь до xps файла, размер шрифт, необходимый для генерации кода и размер в байтах этой информации (не используется)</returns>
        Tuple<string, Uri, Stream, int> GetBarcodeForXps(BarcodeDescription barcode, System.Windows.Size pageSize);

        /// <summary>
        /// Генерирует линию штриход как Path для вброски в XPS (для ServicePageGenerator)
        /// </summary>
        /// <param name="content"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <param name="barcodeHeight"></param>
        /// <param name="scale"></param>
        /// <param name="showText"></param>
        /// <param name="textOnly"></param>
        /// <returns>Path данного штриход-кода, путь до xps файла, размер шрифт, необходимый для генерации кода и размер в байтах этой информации (не используется)</returns>
        Tuple<string, Uri, Stream, int> GetBarcodeInPaths(string content, string offsetX, string offsetY, string barcodeHeight, string scale, bool showText, bool textOnly);
    }
}
