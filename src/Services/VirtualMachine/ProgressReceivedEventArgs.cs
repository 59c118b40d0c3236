/*
 * Carries one byte-sized progress value to progress handlers; the value is set only by the
 * constructor.
 */
namespace LorraVo.Services.VirtualMachine {
    public class ProgressReceivedEventArgs {
        #region Constructors (1) 

        public ProgressReceivedEventArgs(byte progress) {
            Progress = progress;
        }

        #endregion Constructors 

        #region Properties (1) 

        public byte Progress { get; private set; }

        #endregion Properties 
    }
}
