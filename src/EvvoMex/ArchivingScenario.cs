/*
 * Three archiving modes; SapConnector.UploadFile picks its COM call by mode.
 */
namespace EvvoMex
{
  internal enum ArchivingScenario
  {
    EarlyBarcode,
    LateBarcode,
    EarlyWorkflow
  }
}
