using System;
using System.Collections.Generic;
using VelviBex.Utils;

namespace VelviBex.Model.BrinotiaFileSystem
{
    /// <summary>
    /// Разбиение массива на блоки для передачи в файловую систему прибора
    /// </summary>
    public interface IArrayPartitioner
    {
        PartitionedArray DoPartitioning(byte[] inputArray);

        int CalcPartitionCount(byte[] inputArray);

        int CalcPartitionCount(int inputArrayLength);

        int CalcPartitonSize();
    }

    /// <summary>
    /// Разбиение массива на партиции
    /// </summary>
    public class PartitionedArray
    {
        /// <summary>
        /// Partitions stay in the order they were added, which is their order in the source array.
        /// </summary>
        private readonly IList<byte[]> fPartitions = new List<byte[]>();

        /// <summary>
        /// Коллекция партиций
        /// </summary>
        public IList<byte[]> Partitions
        {
            get { return fPartitions; }
        }

        /// <summary>
        /// Количество партиций
        /// </summary>
        public int PartitionsCount
        {
            get
            {
                return Partitions.Count;
            }
        }

        /// <summary>
        /// Добавление партиции
        /// </summary>
        /// <param name="partition">раздел массива байтов</param>
        public void AddPartition(byte[] partition)
        {
            Partitions.Add(partition);
        }
    }

    /// <summary>
    /// Splits data into blocks of CalcPartitonSize() bytes. Every block is full except the last,
    /// which holds only the remainder.
    /// </summary>
    public class StandardArrayPartitioner : IArrayPartitioner
    {        
        /// <summary>
        /// Выполнить разбиение входного массива
        /// </summary>
        /// <param name="inputArray">Входных массив байт</param>
        /// <returns>Разбитый массив</returns>
        public PartitionedArray DoPartitioning(byte[] inputArray)
        {
            PartitionedArray outArray = new PartitionedArray();

            // Вычисляемколичество разделов
            int partCount = this.CalcPartitionCount(inputArray);
            // arrayLen counts the bytes left after the current block. It goes to zero or below on
            // the last pass. For 1300 bytes the values are 788, 276 and -236.
            int arrayLen = inputArray.Length;
            for (int i = 0; i < partCount; i++)
            {
                arrayLen = arrayLen - this.CalcPartitonSize();
                // For 1300 bytes this gives blocks of 512, 512 and 276 bytes. Copying always
                // starts at i * 512.
                byte[] partition = this.AllocatePartition(arrayLen);
                Array.Copy(inputArray, i * this.CalcPartitonSize(), partition, 0, partition.Length);
                outArray.AddPartition(partition);
            }

            // An empty input gives zero blocks and an empty collection.
            return outArray;
        }
        
        /// <summary>
        /// Рассчитать необходимое число разделов для массива
        /// </summary>
        /// <param name="inputArray">Массив для разбиения когда известен только его размер</param>
        /// <returns>Число разделов</returns>
        public int CalcPartitionCount(byte[] inputArray)
        {
            int fileSize = inputArray.Length;
            return this.CalcPartitionCount(fileSize, CalcPartitonSize());
        }

        /// <summary>
        /// Рассчитать необходимое число разделов для массива размером в байтах
        /// </summary>
        /// <param name="inputArrayLength">Размер массива в байтах</param>
        /// <returns>Число разделов</returns>
        public int CalcPartitionCount(int inputArrayLength)
        {
            return this.CalcPartitionCount(inputArrayLength, CalcPartitonSize()); 
        }

       /// <summary>
        /// Рассчитать размер раздела
        /// </summary>
        /// <returns>Размер раздела в байтах</returns>
        public int CalcPartitonSize()
        {
            // размер полезных данных в пакете
            return Consts.StandardPcbPackSize;
        }

       /// <summary>
       /// Выделить раздел (партицию) необходимого размера
        /// </summary>
        /// <param name="arrayLength">Рэсмер для раздела (может быть и меньше стандартного раздела)</param>
       /// <returns>Массив для партиции</returns>
        private byte[] AllocatePartition(int arrayLength)
        {
            byte[] packData = null;
            // если после этого раздела ещё остаются данные, выделяем полный раздел
            if (arrayLength > 0)
            {
                // Bytes remain after this block, so it takes a full 512.
                packData = new byte[this.CalcPartitonSize()];
            }
            // в противном случае выделяем столько байт, сколько осталось, и тем самым закончим цикл
            else
            {
                // arrayLen is zero or negative here. For -236 this gives 512 - 236 = 276 bytes.
                // For an exact multiple, where arrayLen is 0, it gives a full 512-byte block.
                packData = new byte[this.CalcPartitonSize() + arrayLength];
            }
            return packData;
        }

        /// <summary>
        /// Расчитать число разделов
        /// </summary>
        /// <param name="fileSize">Размер массива идущего на разделы</param>
        /// <param name="packSize">Размер раздела</param>
        /// <returns>Искомое число разделов</returns>
        private int CalcPartitionCount(int fileSize, int packSize)
        {
            // This is a ceiling division. 1300 gives 3, 1024 gives 2, and 0 gives 0.
            int packCount = fileSize / packSize;
            if (fileSize % packSize != 0)
            {
                packCount = packCount + 1;
            }
            return packCount;
        }
    }
}
