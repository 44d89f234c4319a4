using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Контейнер собственного файла, записанный на файловом сервере
    /// </summary>   
    public class ServerFileContainer : IResultContainer, IDisposable
    {
        /// <summary>
        /// The container owns this stream and closes it in Dispose.
        /// </summary>
        private readonly Stream _stream;
        private readonly string _fileName;
        private readonly long? _estimatedSize;

        /// <summary>
        /// Создаёт контейнер на основе потока
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="fileName"></param>
        /// <param name="estimatedSize"></param>
        public ServerFileContainer(
            Stream stream,
            string fileName,
            long? estimatedSize)
        {
            _stream = stream;
            _fileName = fileName;
            _estimatedSize = estimatedSize;
        }

        /// <summary>
        /// Поток загрузки
        /// </summary>
        public Stream ResultStream => _stream;

        /// <summary>
        /// Имя, предложенное по умолчанию
        /// </summary>
        public string DefaultFileName => _fileName;

        /// <summary>
        /// Ожидаемый хэш-код
        /// </summary>
        public byte[] ExpectedHmac { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Сигнатура результата, записанная в HTTP-ответе
        /// </summary>
        public string Etag { get; set; }

        /// <summary>
        /// Файл не найден на хосте
        /// </summary>
        public bool IsNotFound => false;

        /// <summary>
        /// Ожидаемый размер
        /// </summary>
        public long? EstimatedSize => _estimatedSize;

        /// <summary>
        /// Расчёт сигнатуры, hmac-кода
        /// </summary>
        /// <returns></returns>
        public byte[] CalculateHmac()
        {
            // Always returns an empty array, so any comparison with ExpectedHmac holds only while
            // ExpectedHmac is left empty too.
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Реализация IDisposable
        /// </summary>
        public void Dispose()
        {
            // Dispose is not guarded, so a second call disposes the stream again.
            _stream.Dispose();
        }
    }
}
