/*
 * Moves customers between the SAE customer store and the ERP customer store, and replicates them
 * through XML files on an FTP server. The SQL repositories built in getInstance share one
 * TransactionSqlConnectionDB. Because of that, save, saveAndUploadXml, update and
 * updateAndUploadXml each end by committing or rolling back all their database writes together,
 * then closing and reopening that object for the next call. A new customer's CLAVE comes either
 * from a stored counter, in automatic mode read from configuration at construction, or from the
 * customer's own CLAVE. importFromFtp downloads files, parses each into a customer and inserts or
 * updates it, using the replica history to skip customers already handled.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using Controller;
using Model.Concrete;
using Model.Shared;
using System.IO;

namespace Controller
{
    public class ClienteSaeController
    {
        private IClienteSaeRepository clienteRepository;
        private IClienteErpRepository clienteErpRepository;
        private ITblControlClieRepository tblControlRepository;
        private ICLIE_CLIBRepository cliClibRepository;
        /// <summary>
        /// Shared with the SQL repositories in getInstance; committed or rolled back at the end of
        /// each save and update method.
        /// </summary>
        private TransactionSqlConnectionDB transaction;
        private IDocumentClienteErpRepository xmlClienteDocument;
        private IDocumentoRepository ftpRepository;
        private IRegistroReplicaProvClieRepository historialReplicaRepository;
        /// <summary>
        /// Both folders are set to "Clientes/" in the constructor; the server folder is the upload
        /// target and the source for importFromFtp, and the local folder is passed as the second
        /// argument of the download.
        /// </summary>
        public string TargetFolderInServer { get; set; }
        public string TargetFolderInLocalHost { get; set; }
        public string EmailAvisos { get; set; }
        /// <summary>
        /// Decides whether new customers are numbered from the control table counter; it is set
        /// once from configuration in the constructor.
        /// </summary>
        public bool IsAutomatico { get; set; }

        public ClienteSaeController(IClienteSaeRepository clienteRepository, IClienteErpRepository clienteErpRepository,
            ITblControlClieRepository tblControlRepository, ICLIE_CLIBRepository cliClibRepository, TransactionSqlConnectionDB transaction,
            IDocumentClienteErpRepository xmlClienteDocument, IDocumentoRepository ftpRepository, IRegistroReplicaProvClieRepository historialReplicaRepository)
        {
            this.clienteRepository = clienteRepository;
            this.clienteErpRepository = clienteErpRepository;
            this.tblControlRepository = tblControlRepository;
            this.cliClibRepository = cliClibRepository;
            this.transaction = transaction;
            this.xmlClienteDocument = xmlClienteDocument;
            this.ftpRepository = ftpRepository;
            this.historialReplicaRepository = historialReplicaRepository;

            // Configuration is read only here, so later configuration changes do not reach
            // IsAutomatico or EmailAvisos unless the properties are set again.
            Model.Entities.Configuracion configuracion = getConfig();

            this.IsAutomatico = configuracion.ConfiguracionProvClie.ClienteAutomatico;
            this.TargetFolderInServer = "Clientes/";
            this.TargetFolderInLocalHost = "Clientes/";
            this.EmailAvisos = configuracion.ConfiguracionProvClie.EmailAvisos;
        }

        public IEnumerable<ClienteSae> getClientesSae()
        {
            return this.clienteRepository.getClientes();
        }

        public IEnumerable<ClienteErp> getClientesErp()
        {
            return this.clienteErpRepository.getClientes();
        }

        public bool importarCliente(ClienteSae cliente)
        {
            return this.clienteErpRepository.import(cliente);
        }

        public bool isEmpty()
        {
            return this.clienteErpRepository.isEmpty();
        }

        /// <summary>
        /// With updateClave in automatic mode, the next number is the stored counter plus one.
        /// Otherwise the customer's own CLAVE is parsed, and text that is not a number gives 0.
        /// </summary>
        public int getClave(ClienteErp cliente, bool updateClave)
        {
            int clave = 0;
            if (updateClave && this.IsAutomatico)
            {
                TblControlClie tblControlClie = this.tblControlRepository.getTblControl();
                // The increment is made on the loaded object; save writes the new number back
                // through tblControlRepository.update. For example, a stored counter of 120 gives
                // 121.
                clave = ++tblControlClie.Clave;
            }
            else
            {
                // The trim lets a padded key such as " 57 " parse to 57.
                int.TryParse(cliente.CLAVE.Trim(), out clave);
            }
            return clave;
        }

        public string getMatriz(string rfc)
        {
            return this.clienteRepository.getMatriz(rfc);
        }

        /// <summary>
        /// Steps run in order and stop at the first failure because of the &amp;&amp; chain:
        /// counter (only with automatic numbering), CLIB row, then both customer stores. Any failure
        /// or exception rolls back all of them together.
        /// </summary>
        public bool save(ClienteErp cliente, bool updateClave = true)
        {
            bool success = true;
            // IsSave is set before anything else, so the customer is marked as an insert even if
            // the save then fails; importFromFtp and clienteIsNotNullAndNotExistInHistorial read
            // this flag to treat a customer as an insert rather than an update.
            cliente.IsSave = true;
            try
            {
                int clave = getClave(cliente, updateClave);
                CLIE_CLIB cLIE_CLIB = new CLIE_CLIB(clave);
                // The normalized number replaces the customer's CLAVE before ClienteSae.From
                // builds the SAE record, so both stores get the same key; " 57 " becomes "57".
                cliente.CLAVE = clave.ToString();
                ClienteSae clienteSae = ClienteSae.From(cliente);

                if (this.IsAutomatico)
                {
                    // The counter is written first, so with automatic numbering the new number is
                    // stored in the same transaction as the customer rows and is rolled back with
                    // them.
                    success = success && this.tblControlRepository.update(clave);
                }
                success = success && this.cliClibRepository.save(cLIE_CLIB);
                success = success && this.clienteRepository.save(clienteSae);
                success = success && this.clienteErpRepository.save(cliente);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", e));
            }
            finally
            {
                // Closing and reopening after the commit or rollback leaves the shared transaction
                // object ready for the next operation on this controller.
                if (success)
                {
                    this.transaction.commit();
                    this.transaction.close();
                    this.transaction.open();
                }
                else
                {
                    this.transaction.rollback();
                    this.transaction.close();
                    this.transaction.open();
                }
            }

            return success;
        }

        public bool saveAndUploadXml(ClienteErp cliente)
        {
            bool success = true;
            cliente.IsSave = true;
            try
            {
                // Passing false keeps the customer's own CLAVE instead of drawing the next counter
                // value.
                int clave = getClave(cliente, false);
                CLIE_CLIB cLIE_CLIB = new CLIE_CLIB(clave);
                cliente.CLAVE = clave.ToString();
                ClienteSae clienteSae = ClienteSae.From(cliente);

                if(this.IsAutomatico)
                {
                    // The kept key moves the counter only forward.
                    if (clave > this.tblControlRepository.getTblControl().Clave)
                    {
                        success = success && this.tblControlRepository.update(clave);
                    }
                    // Here the CLIB row is written only in automatic mode, whereas save writes it
                    // every time.
                    success = success && this.cliClibRepository.save(cLIE_CLIB);
                }
                success = success && this.clienteRepository.save(clienteSae);
                success = success && this.clienteErpRepository.save(cliente);
                // success doubles as the create flag, which gives the "I" file-name prefix when
                // the database writes succeeded. If they failed, the prefix would be "U", but the
                // XML and upload steps are skipped anyway. For example, CLAVE "57" gives
                // ...\ErpClientesXmls\57_I.xml.
                string pathToUpload = getPath(cliente.CLAVE, success);
                success = success && xmlClienteDocument.saveAsXml(cliente, pathToUpload);
                // The upload runs inside the try, so a failed XML write or FTP upload also rolls
                // back the database writes.
                success = success && ftpRepository.upload(pathToUpload, TargetFolderInServer);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", e));
            }
            finally
            {
                if (success)
                {
                    this.transaction.commit();
                    this.transaction.close();
                    this.transaction.open();
                }
                else
                {
                    this.transaction.rollback();
                    this.transaction.close();
                    this.transaction.open();
                }
            }

            return success;
        }

        public int importFromFtp()
        {
            int canContinue = 0;
            // Name of the store field checked for an existing customer name before an insert.
            string documento = "NOMBRE";
            try
            {
                var files = ftpRepository.download(TargetFolderInServer, TargetFolderInLocalHost);

                foreach (var file in files)
                {
                    if (File.Exists(file))
                    {
                        ClienteErp clienteErp = xmlClienteDocument.fileXmlToObject(file);

                        // A file that parses to null, or whose CLAVE and action are already in the
                        // replica history, is skipped without writing a history entry.
                        if (clienteIsNotNullAndNotExistInHistorial(clienteErp))
                        {
                            RegistroReplicaProvClie historyReplica = null;

                            // IsSave as read from the file decides between insert and update.
                            if (clienteErp.IsSave)
                            {

                                // An insert whose NOMBRESAE already exists in the store is not
                                // saved; instead it is recorded in the history as processed with
                                // errors, tagged with the field and the name.
                                if (notExistNombreInRepository(documento, clienteErp.NOMBRESAE))
                                {
                                    // In automatic mode save renumbers the customer, so the history
                                    // entry records the new CLAVE rather than the one read from the file.
                                    bool success = save(clienteErp, this.IsAutomatico);

                                    // A failed insert leaves historyReplica null, so no history
                                    // entry is written for that customer.
                                    if (success)
                                    {
                                        // canContinue counts only customers actually inserted or
                                        // updated, and this count is what the method returns.
                                        canContinue++;
                                        historyReplica = RegistroReplicaProvClie.CreateTipoCliente(clienteErp.CLAVE, TipoAccionProvClie.INSERT);
                                    }
                                    else
                                    {
                                        NetMailService mailService = new NetMailService();
                                        mailService.AddressTo = EmailAvisos;
                                        mailService.BodyText = string.Format("El cliente {0} no pudo ser insertado.", clienteErp.CLAVE);
                                    }
                                }
                                else
                                {
                                    historyReplica = RegistroReplicaProvClie.CreateTipoCliente(clienteErp.CLAVE, TipoAccionProvClie.INSERT);
                                    historyReplica.TipoProcesado = TipoProcesadoProvClie.PROCESSED_WITH_ERRORS;
                                    historyReplica.Tag = string.Format("Existe un registro con el valor[{0}:{1}]", documento, clienteErp.NOMBRESAE);
                                }

                            }
                            else
                            {
                                // Updates are not checked for duplicate names, and a failed update
                                // writes no history entry.
                                bool success = update(clienteErp);
                                if (success)
                                {
                                    canContinue++;
                                    historyReplica = RegistroReplicaProvClie.CreateTipoCliente(clienteErp.CLAVE, TipoAccionProvClie.UPDATE);
                                }
                            }
                            if (historyReplica != null)
                                this.historialReplicaRepository.save(historyReplica);
                        }

                    }
                }

            }
            catch (Exception ioex)
            {
                // save and update catch their own exceptions, so whatever lands here comes from
                // the download, a parse or a history write; it ends the loop, and customers
                // handled before it stay counted and committed.
                Console.WriteLine("Error al realizar la importacion: {0}", ioex);
            }

            return canContinue;
        }

        public bool isValidClaveManual(string clave)
        {
            bool valid = false;
            // A manual key is valid only when no SAE customer already has it.
            valid = !this.clienteRepository.existClave(clave);
            return valid;
        }

        public bool buildXml(ClienteErp clienteErp, string directory)
        {
            // Unlike getPath, this name has no I/U suffix: directory "C:\x" with CLAVE " 57 "
            // gives C:\x\57.xml.
            string path = string.Format("{0}\\{1}.xml", directory, clienteErp.CLAVE.Trim());
            return this.xmlClienteDocument.saveAsXml(clienteErp, path);
        }

        private bool notExistNombreInRepository(string field, string value)
        {
            bool success = true;
            // True when no SAE customer holds this value in the named field.
            success = !this.clienteRepository.containsValueInField(field, value);
            return success;
        }

        private bool clienteIsNotNullAndNotExistInHistorial(ClienteErp cliente)
        {
            bool isNotExist = true;
            if (cliente == null)
            {
                isNotExist = false;
            }
            else
            {
                // The action searched for follows IsSave, so an insert and a later update of the
                // same CLAVE are tracked as separate history entries.
                TipoAccionProvClie tipoAccion = cliente.IsSave ? TipoAccionProvClie.INSERT : TipoAccionProvClie.UPDATE;
                RegistroReplicaProvClie registroReplica = this.historialReplicaRepository.searchRegistro(cliente.CLAVE, TipoEntidadProvClie.CLIENTE, tipoAccion);

                if (registroReplica != null)
                {
                    isNotExist = false;
                }
            }
            return isNotExist;
        }

        public bool update(ClienteErp cliente)
        {
            // Marks the customer as an update before writing; both stores are updated in one
            // transaction, which commits only if both succeed.
            cliente.IsSave = false;
            bool success = true;
            try
            {
                ClienteSae clienteSae = ClienteSae.From(cliente);

                success = success && this.clienteRepository.update(clienteSae);
                success = success && this.clienteErpRepository.update(cliente);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", e));
            }
            finally
            {
                if (success)
                {
                    this.transaction.commit();
                    this.transaction.close();
                    this.transaction.open();
                }
                else
                {
                    this.transaction.rollback();
                    this.transaction.close();
                    this.transaction.open();
                }
            }

            return success;
        }

        public bool updateAndUploadXml(ClienteErp cliente)
        {
            cliente.IsSave = false;
            bool success = true;
            try
            {
                ClienteSae clienteSae = ClienteSae.From(cliente);

                success = success && this.clienteRepository.update(clienteSae);
                success = success && this.clienteErpRepository.update(cliente);
                // IsSave was set to false above, so the file name here always ends in _U, as in
                // 57_U.xml.
                string pathToUpload = getPath(cliente.CLAVE, cliente.IsSave);
                success = success && xmlClienteDocument.saveAsXml(cliente, pathToUpload);
                success = success && ftpRepository.upload(pathToUpload, TargetFolderInServer);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine(string.Format("Error al guardar cliente: {0}", e));
            }
            finally
            {
                if (success)
                {
                    this.transaction.commit();
                    this.transaction.close();
                    this.transaction.open();
                }
                else
                {
                    this.transaction.rollback();
                    this.transaction.close();
                    this.transaction.open();
                }
            }

            return success;
        }

        public string getPath(string clave, bool isCreate)
        {
            string relativePath = "ErpClientesXmls";
            string prefix = isCreate ? "I" : "U";
            // The existence check, creation and returned path are all built from the base directory.
            string folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
            // The folder is created on first use, so callers can write the XML without preparing
            // it first.
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            string path = string.Format("{0}\\{1}\\{2}_{3}.xml", AppDomain.CurrentDomain.BaseDirectory, relativePath, clave.Trim(), prefix);
            // When BaseDirectory ends in a backslash, the format produces a doubled one, which
            // this collapses: "C:\app\" with clave "57" and create true gives
            // C:\app\ErpClientesXmls\57_I.xml.
            path = path.Replace("\\\\", "\\");
            return path;
        }

        private Configuracion getConfig()
        {
            // The configuration repository is built here rather than injected, so the constructor
            // always reads configuration through SqlConfiguracionRepository.
            var SqlConfiguracionReppositroy = new Model.Concrete.SqlConfiguracionRepository();
            return SqlConfiguracionReppositroy.getConfiguracion();
        }

        public static ClienteSaeController getInstance()
        {
            // All four SQL repositories receive this same transaction object, which is what lets
            // the save and update methods commit or roll back their writes together; the XML, FTP
            // and replica history repositories are built without it.
            var transaction = new TransactionSqlConnectionDB();
            ClienteSaeController controller = new ClienteSaeController
            (
                clienteRepository: new Model.Concrete.SqlClienteSaeRepository(transaction),
                clienteErpRepository: new Model.Concrete.SqlClienteErpRepository(transaction),
                tblControlRepository: new Model.Concrete.SqlTblControlClieRepository(transaction),
                cliClibRepository: new Model.Concrete.SqlCLIE_CLIBRepository(transaction),
                transaction: transaction,
                xmlClienteDocument: new Model.Concrete.XmlDocumentClienteErpRepository(),
                ftpRepository: new Model.Concrete.FtpDocumentoRepository(),
                historialReplicaRepository: new Model.Concrete.SqlRegistroReplicaProvClieRepository()
            );
            return controller;
        }
    }
}
