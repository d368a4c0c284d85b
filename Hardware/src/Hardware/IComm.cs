namespace Hardware
{
    /// Communication module interface.
    /// <summary>
    ///  IComm Interface 
    /// </summary>
    public interface IComm
    {
        // Opens The PC Serial Port
        /// <summary>
        /// Opens the PC serial port
        /// </summary>
        /// <returns>Returns true if successfull else returns false</returns>
        [System.Runtime.InteropServices.DispId(1)]
        bool OpenPort();

        // Closes The PC Serial Port
        /// <summary>
        /// Closes the PC serial port
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        void ClosePort();

        // Returns Rx Data String From The PC Serial Port
        /// <summary>
        /// updates the first active buffer with the computed measured values commaseperated values with no terminator char '\r'
        /// </summary>
        /// <returns>Returns the buffer contents</returns>
        [System.Runtime.InteropServices.DispId(3)]
        byte[] RxByteBuffer();

        /// <summary>
        /// updates the active buffer with all values commaseperated values with no terminator char '\r'
        /// </summary>
        /// <returns>Returns contents of the buffer</returns>
        [System.Runtime.InteropServices.DispId(4)]
        string RecieveBuffer();

        // Write Data String To The PC Serial Port
        /// <summary>
        /// Transmits the string paramter
        /// </summary>
        /// <param name="str"></param>
        [System.Runtime.InteropServices.DispId(5)]
        bool Send(string str);

        //Update the Connected device property in a device comm class
        /// <summary>
        /// Update the Connected device property in a device comm class
        /// </summary>
        /// <param name="value"></param>
        [System.Runtime.InteropServices.DispId(6)]
        long ProductID
        {
            // Write-only property. Implementations receive the product id, but callers cannot read
            // it back.
            set;
        }

        // property to get entire binary data
        [System.Runtime.InteropServices.DispId(7)]
        byte[] RxByteDataBuffer
        {
            get;
        }

        // property to return Rx data string from the PC serial port buffer
        [System.Runtime.InteropServices.DispId(8)]
        string ReceivedData
        {
            get; set;
        }

    }
}
