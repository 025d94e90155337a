using System;
using VelviBex.Utils;

namespace VelviBex.Model.BrinotiaFileSystem
{
    /// <summary>
    /// Файл в файловой системе прибора
    /// </summary>
    /// <remarks>
    /// A file is moved block by block, one block per request, each request waiting for its reply.
    /// A written block is sent with mode FileStart for the first block, FileAppend for the middle
    /// ones and FileEnd for the last, so a one-block file goes as FileEnd at offset 0. The reply
    /// starts with a result code; a read reply carries the block's bytes after it.
    /// </remarks>
    public class BrinotiaFileSystem
    {
        private static readonly TimeSpan BlockTimeout = TimeSpan.FromSeconds(10);

        private readonly string fFileName;

        /// <summary>
        /// Файл с заданным именем из 4 символов
        /// </summary>
        public BrinotiaFileSystem(string fileName)
        {
            fFileName = fileName;
        }

        /// <summary>
        /// Записать данные в файл; progress вызывается после каждого блока
        /// </summary>
        public void Write(byte[] data, IArrayPartitioner partitioner, Action<int> progress)
        {
            PartitionedArray parts = partitioner.DoPartitioning(data);
            int offset = 0;
            for (int i = 0; i < parts.PartitionsCount; i++)
            {
                byte mode = i == parts.PartitionsCount - 1 ? Consts.BrinotiaFileSystem_FileEnd
                    : i == 0 ? Consts.BrinotiaFileSystem_FileStart : Consts.BrinotiaFileSystem_FileAppend;
                ConToPcb.Singleton.SendWriteFileToBrinotiaFileSystem(fFileName, offset, mode, parts.Partitions[i]);
                CheckReply(RecCommandsEvents.BrinotiaFileSystemBlockWriteFinish);
                offset += parts.Partitions[i].Length;
                progress?.Invoke(i + 1);
            }
        }

        /// <summary>
        /// Прочитать файл в buffer целиком
        /// </summary>
        /// <param name="stopQuietlyOnError">true: a failed block ends the read without an
        /// exception, leaving the rest of buffer as it was (for files the controller may not
        /// hold)</param>
        public void Read(byte[] buffer, IArrayPartitioner partitioner, Action<int> progress, bool stopQuietlyOnError)
        {
            int blockSize = partitioner.CalcPartitonSize();
            int count = partitioner.CalcPartitionCount(buffer.Length);
            for (int i = 0; i < count; i++)
            {
                int offset = i * blockSize;
                int length = System.Math.Min(blockSize, buffer.Length - offset);
                ConToPcb.Singleton.SendReadFileFromBrinotiaFileSystem(fFileName, offset, length);
                byte[] reply;
                try
                {
                    reply = CheckReply(RecCommandsEvents.BrinotiaFileSystemBlockReadFinish);
                }
                catch (BrinotiaFileSystemOperationException)
                {
                    if (stopQuietlyOnError)
                    {
                        return;
                    }

                    throw;
                }

                Array.Copy(reply, 1, buffer, offset, System.Math.Min(length, reply.Length - 1));
                progress?.Invoke(i + 1);
            }
        }

        /// <summary>
        /// Waits for the block's reply and returns it; throws when none came or its code is not Ok.
        /// </summary>
        private byte[] CheckReply(RecCommandsEvents replyEvent)
        {
            byte[] reply;
            if (!ConToPcb.Singleton.WaitForEvent(replyEvent, BlockTimeout, out reply) || reply == null)
            {
                throw new BrinotiaFileSystemOperationException(BrinotiaFileSystemOperationResultCode.Timeout,
                    string.Format(ConToPcb_Res.Exception_FileSystemNoReply, fFileName));
            }

            var code = (BrinotiaFileSystemOperationResultCode)reply[0];
            if (code != BrinotiaFileSystemOperationResultCode.Ok)
            {
                throw new BrinotiaFileSystemOperationException(code,
                    string.Format(ConToPcb_Res.Exception_FileSystemReportedError, fFileName, reply[0]));
            }

            return reply;
        }
    }
}
