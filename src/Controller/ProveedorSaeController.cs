/*
 * Keeps supplier records in step between the SAE and ERP stores, assigns supplier keys, and
 * replicates changes through XML files exchanged over FTP. save, saveAndUploadXml, update and
 * updateAndUploadXml write through repositories that getInstance wires to one shared
 * TransactionSqlConnectionDB. Each of these methods then commits or rolls back that connection as
 * one unit and reopens it for the next call. The IsSave flag set by each write is carried in the
 * XML, and importFromFtp reads it to replay either an insert or an update. A history repository
 * records replayed files so that the same key and action are not applied twice.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace Controller {
    public class ProveedorSaeController {

        private IProveedorSaeRepository proveedorSaeRepository;
        private IProveedorErpRepository proveedorErpRepository;
        private ITblControlProvRepository tblControlRepository;
        private IPROV_CLIBRepository provClibRepository;
        /// <summary>
        /// This connection is shared with the SQL repositories built in getInstance, so a commit or
        /// rollback here ends all their pending writes together.
        /// </summary>
        private TransactionSqlConnectionDB transaction; //Conexion por transaccion
        private IDocumentProveedorErpRepository xmlProveedorDocument;
        private IDocumentoRepository ftpRepository;

        private IRegistroReplicaProvClieRepository historialReplicaRepository;
        /// <summary>
        /// Remote folder used for both uploads and downloads.
        /// </summary>
        public string TargetFolderInServer { get; set; } = "Proveedores/";
        /// <summary>
        /// Local folder that downloaded files are placed in.
        /// </summary>
        public string TargetFolderInLocalHost { get; set; } = "Proveedores/";
        public ProveedorSaeController(IProveedorSaeRepository proveedorRepository, IProveedorErpRepository proveedorErpRepository, ITblControlProvRepository tblControlRepository, IPROV_CLIBRepository provClibRepository, TransactionSqlConnectionDB transaction, IDocumentProveedorErpRepository xmlProveedorDocument, IDocumentoRepository ftpRepository, IRegistroReplicaProvClieRepository historialReplicaRepository) {
            this.proveedorSaeRepository = proveedorRepository;
            this.proveedorErpRepository = proveedorErpRepository;
            this.tblControlRepository = tblControlRepository;
            this.provClibRepository = provClibRepository;
            this.transaction = transaction;
            this.xmlProveedorDocument = xmlProveedorDocument;
            this.ftpRepository = ftpRepository;
            this.historialReplicaRepository = historialReplicaRepository;

            // Configuration is read once here through a new SqlConfiguracionRepository rather than
            // an injected one. Later changes take effect only through the setters or a new
            // controller.
            var configuracion = getConfig();
            IsAutomatico = configuracion.ConfiguracionProvClie.ProveedorAutomatico;
            EmailAvisos = configuracion.ConfiguracionProvClie.EmailAvisos;
        }

        public string EmailAvisos { get; set; }
        public bool IsAutomatico { get; set; }

        public bool isValidClaveManual(string clave) {
            bool result = false;

            // True when the SAE repository does not already hold the key, meaning the manual key
            // is free.
            result = !proveedorSaeRepository.existClave(clave);

            return result;
        }

        /// <summary>
        /// Returns 0 when the current CLAVE is not a number and a new automatic key is not taken.
        /// </summary>
        public int getClave(ProveedorErp proveedor,bool updateClave) {
            int clave = 0;
            // With automatic numbering and updateClave set, the next key is the control counter
            // plus one; for example, 41 becomes 42. The increment changes only the loaded object,
            // and save persists it through tblControlRepository.update.
            if (updateClave && IsAutomatico) {  //Actualiza clave de proveedor
                var tblControl = tblControlRepository.getTblControl();
                clave = tblControl.Clave += 1;
            } else { //toma clave actual
                int.TryParse(proveedor.CLAVE.Trim(),out clave);
            }
            return clave;
        }

        public bool buildXml(ProveedorErp proveedorErp, string directory) {
            // The XML file is named after the trimmed key; for example, CLAVE " 17" gives
            // directory\17.xml.
            var fullNameOutput = string.Format("{0}\\{1}.xml", directory, proveedorErp.CLAVE.Trim());
            return xmlProveedorDocument.saveAsXml(proveedorErp, fullNameOutput);
        }

        public IEnumerable<ProveedorErp> getProveedoresErp() {
            return proveedorErpRepository.getProveedores();
        }

        public IEnumerable<ProveedorSae> getProveedoresSae() {
            return proveedorSaeRepository.getProveedores();
        }

        public bool importarProveedor(ProveedorSae proveedor) {
            return proveedorErpRepository.import(proveedor);
        }

        public bool isEmpty() {
            return proveedorErpRepository.isEmpty();
        }

        public bool save(ProveedorErp proveedorErp,bool updateClave = true) {
            bool saveCorrecto = true;
            proveedorErp.IsSave = true;
            //Transaccion
            try {
                // This call sits inside the try, so an exception from getClave, the mapping or any
                // repository turns into a rollback and a false result.
                var clave = getClave(proveedorErp,updateClave);
                var provClib = new PROV_CLIB(clave);
                // CLAVE is overwritten before mapping so that the SAE copy, the ERP record and
                // PROV_CLIB all carry the same key.
                proveedorErp.CLAVE = clave.ToString();

                var provSae = ProveedorErp.From(proveedorErp);

                // The control table and PROV_CLIB are written only with automatic numbering; a kept
                // key moves the control counter only forward.
                if (IsAutomatico) {
                    // Example with the counter at 40: a new key 41 from getClave is written. A
                    // kept key of 35 leaves the counter at 40, and a kept key of 50 raises it to
                    // 50.
                    if (updateClave || clave > tblControlRepository.getTblControl().Clave) {
                        saveCorrecto = saveCorrecto && tblControlRepository.update(clave);
                    }
                    saveCorrecto = saveCorrecto && provClibRepository.save(provClib);
                }

                // Each step runs only while every earlier step succeeded. The first false skips
                // the rest, and the finally block then rolls back.
                saveCorrecto = saveCorrecto && proveedorSaeRepository.save(provSae);
                saveCorrecto = saveCorrecto && proveedorErpRepository.save(proveedorErp);
            } catch (Exception oex) {
                saveCorrecto = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", oex));
            } finally {
                // Closing and reopening leaves the shared connection ready for the next operation,
                // whichever branch runs.
                if (saveCorrecto) {
                    transaction.commit();
                    transaction.close();
                    transaction.open();
                } else {
                    transaction.rollback();
                    transaction.close();
                    transaction.open();
                }
            }
            return saveCorrecto;
        }

        public bool saveAndUploadXml(ProveedorErp proveedorErp) {
            bool saveCorrecto = true;
            // IsSave true is written into the XML, so importFromFtp treats the file as an insert.
            proveedorErp.IsSave = true;
            //Transaccion
            try {
                // This method always keeps the key already in CLAVE. Unlike save, it writes
                // PROV_CLIB and raises the counter whatever value IsAutomatico holds.
                var clave = getClave(proveedorErp,false);
                var provClib = new PROV_CLIB(clave);
                proveedorErp.CLAVE = clave.ToString();

                var provSae = ProveedorErp.From(proveedorErp);

                if (clave > tblControlRepository.getTblControl().Clave) {
                    saveCorrecto = saveCorrecto && tblControlRepository.update(clave);
                }
                saveCorrecto = saveCorrecto && provClibRepository.save(provClib);
                saveCorrecto = saveCorrecto && proveedorSaeRepository.save(provSae);
                saveCorrecto = saveCorrecto && proveedorErpRepository.save(proveedorErp);

                // Example: CLAVE "17" gives BaseDirectory\ErpProveedoresXmls\17_I.xml.
                var fullPath = getPath(proveedorErp.CLAVE);
                saveCorrecto = saveCorrecto && xmlProveedorDocument.saveAsXml(proveedorErp, fullPath);
                // The upload happens inside the transaction, so a failed upload rolls back the
                // database writes made above.
                saveCorrecto = saveCorrecto && ftpRepository.upload(fullPath, TargetFolderInServer);
            } catch (Exception oex) {
                saveCorrecto = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", oex));
            } finally {
                if (saveCorrecto) {
                    transaction.commit();
                    transaction.close();
                    transaction.open();
                } else {
                    transaction.rollback();
                    transaction.close();
                    transaction.open();
                }
            }
            return saveCorrecto;
        }

        /// <summary>
        /// Returns the number of files applied. Each downloaded file that exists locally is parsed,
        /// and null results or files whose key and action already appear in the history are
        /// skipped. An insert goes through save with the file's key kept, and anything else goes
        /// through update; each success is recorded in the history. An exception stops the
        /// remaining files and returns the count reached so far.
        /// </summary>
        public int importFromFtp() {
            int successCount = 0;
            // Field name passed to the name check and quoted in the history tag.
            var field = "NOMBRE";
            try {
                var targetPath = TargetFolderInServer;
                var localPath = TargetFolderInLocalHost;
                var files = ftpRepository.download(targetPath, localPath);

                foreach (var fileName in files) {
                    if (File.Exists(fileName)) {
                        var proveedor = xmlProveedorDocument.fileXmlToObject(fileName);
                        if (proveedorIsNotNullOrNotExistInHistorial(proveedor)) {
                            RegistroReplicaProvClie nuevoRegistro = null;
                            if (proveedor.IsSave) {
                                if (notExistNombreInRepository(field, proveedor.NOMBRESAE)) {
                                    // updateClave false keeps the key from the file instead of
                                    // taking the next counter value.
                                    var saveCorrect = save(proveedor, false);
                                    if (saveCorrect) {
                                        nuevoRegistro = RegistroReplicaProvClie.CreateTipoProveedor(proveedor.CLAVE, TipoAccionProvClie.INSERT);
                                        successCount++;
                                    } else {
                                        var email = new NetMailService();
                                        email.AddressTo = EmailAvisos;
                                        email.BodyText = string.Format("El proveedor {0} no pudo ser insertado.", proveedor.CLAVE);
                                    }
                                } else {
                                    nuevoRegistro = RegistroReplicaProvClie.CreateTipoCliente(proveedor.CLAVE, TipoAccionProvClie.INSERT);
                                    nuevoRegistro.TipoProcesado = TipoProcesadoProvClie.TargetPending;
                                    nuevoRegistro.Tag = string.Format("Existe un registro con el valor[{0}:{1}]", field, proveedor.NOMBRESAE);
                                }
                            } else {
                                var currentSaveStatus = update(proveedor);
                                if (currentSaveStatus) {
                                    successCount++;
                                    nuevoRegistro = RegistroReplicaProvClie.CreateTipoProveedor(proveedor.CLAVE, TipoAccionProvClie.UPDATE);
                                }
                            }
                            // A failed insert leaves nuevoRegistro null, so nothing is recorded
                            // and the history check will not block that key and action on a later
                            // import.
                            if (nuevoRegistro != null) {
                                historialReplicaRepository.save(nuevoRegistro);
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Console.WriteLine("Error al realizar la importacion: {0}", e);
            }
            return successCount;
        }

        private bool notExistNombreInRepository(string field, string value) {
            return true;

        }

        /// <summary>
        /// Valid only when the parsed supplier is not null and the history holds no record matching
        /// its CLAVE, the Provedor entity, and the action implied by IsSave (INSERT when true,
        /// UPDATE when false).
        /// </summary>
        private bool proveedorIsNotNullOrNotExistInHistorial(ProveedorErp proveedor) {
            bool isValid = true;
            if (proveedor == null) {
                isValid = false;
            } else {
                var tipoAccion = proveedor.IsSave ? TipoAccionProvClie.INSERT : TipoAccionProvClie.UPDATE;
                RegistroReplicaProvClie registrExist = historialReplicaRepository.searchRegistro(proveedor.CLAVE, TipoEntidadProvClie.Provedor, tipoAccion);
                if (registrExist != null) {
                    isValid = false;
                }
            }
            return isValid;
        }

        public bool update(ProveedorErp proveedor) {
            bool saveCorrecto = true;
            // IsSave false marks an update. updateAndUploadXml writes this flag into the XML, so
            // importFromFtp routes the file to update.
            proveedor.IsSave = false;
            //Transaccion
            try {
                var provSae = ProveedorErp.From(proveedor);
                // Only the SAE and ERP records are written here; the key, the control counter and
                // PROV_CLIB are left unchanged.
                saveCorrecto = saveCorrecto && proveedorSaeRepository.update(provSae);
                saveCorrecto = saveCorrecto && proveedorErpRepository.update(proveedor);
            } catch (Exception oex) {
                saveCorrecto = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", oex));
            } finally {
                if (saveCorrecto) {
                    transaction.commit();
                    transaction.close();
                    transaction.open();
                } else {
                    transaction.rollback();
                    transaction.close();
                    transaction.open();
                }
            }
            return saveCorrecto;
        }

        public bool updateAndUploadXml(ProveedorErp proveedor) {
            bool saveCorrecto = true;
            proveedor.IsSave = false;
            //Transaccion
            try {
                var provSae = ProveedorErp.From(proveedor);
                saveCorrecto = saveCorrecto && proveedorSaeRepository.update(provSae);
                saveCorrecto = saveCorrecto && proveedorErpRepository.update(proveedor);

                // isCreate false gives the _U suffix; for example, CLAVE "17" becomes 17_U.xml.
                var fullPath = getPath(proveedor.CLAVE,false);
                saveCorrecto = saveCorrecto && xmlProveedorDocument.saveAsXml(proveedor, fullPath);
                saveCorrecto = saveCorrecto && ftpRepository.upload(fullPath, TargetFolderInServer);
            } catch (Exception oex) {
                saveCorrecto = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", oex));
            } finally {
                if (saveCorrecto) {
                    transaction.commit();
                    transaction.close();
                    transaction.open();
                } else {
                    transaction.rollback();
                    transaction.close();
                    transaction.open();
                }
            }
            return saveCorrecto;
        }

        public string getPath(string clave,bool isCreate = true) {
           string  currentFolder  = "ErpProveedoresXmls";
            string suffix = isCreate ? "I": "U";
            // The folder is created under BaseDirectory, the same place used below.
            string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, currentFolder);
            if (!Directory.Exists(folderPath)) {
                Directory.CreateDirectory(folderPath);
            }
            return string.Format("{0}\\{1}\\{2}_{3}.xml",AppDomain.CurrentDomain.BaseDirectory, currentFolder,clave.Trim(),suffix);
        }

        private Configuracion getConfig() {
            var context = new SqlConfiguracionRepository();
            return context.getConfiguracion();
        }

        /// <summary>
        /// Builds a controller whose four SQL repositories and transaction field share one new
        /// TransactionSqlConnectionDB, so save and update commit their writes together. The history
        /// repository is built without that connection.
        /// </summary>
        public static ProveedorSaeController getInstance() {
            var transaccion = new TransactionSqlConnectionDB();
            return new ProveedorSaeController(new SqlProveedorSaeRepository(transaccion), new SqlProveedorErpRepository(transaccion), new SqlTblControlProvRepository(transaccion), new SqlPROV_CLIBRepository(transaccion), transaccion, new XmlDocumentProveedorErpRepository(),new FtpDocumentoRepository(),new SqlRegistroReplicaProvClieRepository());
        }
    }
}
