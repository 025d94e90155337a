using System;

namespace VelviBex.Model.BrinotiaFileSystem
{
    /// <summary>
    /// Исключение операций с файловой системой прибора
    /// </summary>
    public class BrinotiaFileSystemOperationException:Exception
    {
        private readonly BrinotiaFileSystemOperationResultCode fResult;
        private readonly string fErrorMessage;
        
        /// <summary>
        /// Инициализация исключения операций с файловой системой прибора
        /// </summary>
        /// <param name="result">Результат операции</param>
        /// <param name="errorMessage">Сообщение об ошибке в операции с файловой системой прибора</param>
        public BrinotiaFileSystemOperationException(BrinotiaFileSystemOperationResultCode result, string errorMessage)
        {
            // The base Exception message is not set from these arguments, so callers read the
            // device's result code and text through Result and ErrorMessage.
            fResult = result;
            fErrorMessage = errorMessage;
        }

        
        /// <summary>
        /// Код ошибки
        /// </summary>
        public BrinotiaFileSystemOperationResultCode Result
        {
            get { return fResult; }
        }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage
        {
            // Returned exactly as given to the constructor. It may be null, since the constructor
            // does not check it.
            get { return fErrorMessage; }
        }
    }
}
