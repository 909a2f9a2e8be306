/*
 * Extends ICalcValidationWrapper with device settings held as ints and bools, and each setter
 * returns bool. Barcodes are named by uint value and the supported set is a single uint.
 * NoBarCodeSelectedWarning is a separate parameterless call.
 */
namespace WindowsUI
{
    public interface IWPFDeviceOptionsModelWrapper: ICalcValidationWrapper
    {
    bool ResetStepParams();

    int GetDeviceSelection();

    int GetWhichCamera();
    bool SetWhichCamera(int camera);

    int GetCameraResolution();
    bool SetCameraResolution(int resolution);

    int GetLightMode();
    bool SetLightMode(int lightMode);

    bool IsStartImmediately();
    bool SetStartImmediately(bool startImmediately);

    bool HasMaxDuration();

    int GetScanFromType();
    bool SetScanFromType(int type);

    bool SpecifyScanFromField();
    bool SetScanFromFieldSpec(bool set);

    int GetBarCodeCount();
    /// <summary>
    /// The name comes back through a ref string, not a return value.
    /// </summary>
    void GetNameOfBarCode(uint barcode, ref string name);
    uint GetSupportedBarCode();
    bool SetSupportedBarCode(uint barcodes);
    void NoBarCodeSelectedWarning();

    int GetSignaturePresentationType();
    bool SetSignaturePresentationType(int presentation);
    }
}
