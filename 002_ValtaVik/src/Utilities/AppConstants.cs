namespace ValtaVik.Utilities
{
    public static class AppConstants
    {
        /// <summary>
        /// Minimum number of digits a PIN may have.
        /// </summary>
        public const int PinCodeMinLenght = 4;
        
        /// <summary>
        /// Seconds a toast stays on screen.
        /// </summary>
        public const double ToastExistTime = 2.5;
    }
}
