using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	/// <summary>
	/// Provides access to the database table holding the list of pre-loaded Category names.
	/// </summary>
	[Guid("B7BD6F1E-0609-4B76-8F95-2DAF8E5A5E7A")]
	[ClassInterface(ClassInterfaceType.None)]
	public class PreloadedCategories : IPreloadedCategories
	{
		/// <summary>
		/// An enumerator of the number values used to identify the issues we encounter when trying to
		/// delete a category from the database.
		/// </summary>
		public enum CategoryIssueID : byte
		{
			None = 0,
			/// <summary>
			/// The issue values are distinct bits (1, 2, 4), so they can be added together and
			/// tested with a bitwise AND. For example, 2 + 1 = 3 still has bit 1 set for the check
			/// made after the delete.
			/// </summary>
			CategoryAssociationsFound = 1,
			RecordsFound = 2,
			NewOrUpdatedNotSyncedWRecords = 4
		}

		/// <summary>
		/// Holds the location index for the needed db columns within the sql queries.
		/// </summary>
		private struct ParameterIndexes
		{
			public int categoryNameIndex;
			public int lastUserUpdateIndex;
			public int recIDIndex;
			public int otherFieldIndex;
		}

		/// <summary>
		/// Local list which contains the pre-loaded category information.
		/// </summary>
		private List<PreloadedCategory> preloadedList;

		/// <summary>
		/// Flag indicating whether we have created our local list of Category data.
		/// </summary>
		private bool listFilled;

		/// <summary>
		/// DbProperties object being used.
		/// </summary>
		private DBProperties _dbProps;

		/// <summary>
		/// Flag indicating whether Category records were found on the last table load.
		/// </summary>
		private bool listHasRecords=false;

		/// <summary>
		/// Flag indicating whether 1) our Category list has been loaded be done so with
		/// just the SettingSyncState.DeleteToCloud or SettingSyncState.DoNotSyncRecord
		/// records.  This flag is used to determin whether to refresh the list with all
		/// records or just the remaining records when the user has updated records
		/// syncState values for SettingSyncState.DeleteToCloud or SettingSyncState.DoNotSyncRecord.
		/// </summary>
		private bool inactiveListFlagLoaded=false;

		/// <summary>
		/// Comparer intanstance used to keep list sorted as we add new records to it.
		/// </summary>
		private IComparer<PreloadedCategory> listComparer;

		/// <summary>
		/// Constructor.
		/// </summary>
		public PreloadedCategories()
		{
			listComparer=new PreloadedCategorySortAscending();
		}

		/// <summary>
		/// Return's the pre-loaded category data at the specified index.
		/// Returns null if no records were loaded into the list.
		/// </summary>
		/// <param name="index">The index to localte in the list of records.</param>
		/// <returns></returns>
		public PreloadedCategory this[short index]
		{
			get
			{
				if(preloadedList!=null)
				{
					// A negative index is not caught here, and the list indexer then throws
					// ArgumentOutOfRangeException.
					if(index < preloadedList.Count)
					{
						return preloadedList[index];
					}
					else
					{
						throw new ArgumentException("The specified index is greater than the number of rows in the Category list.");
					}
				}

				return null;
			}
		}

		/// <summary>
		/// How many records are in the preloaded category list.
		/// </summary>
		public short Count
		{
			get
			{
				if(preloadedList==null)
					return 0;
				else
					return (short)preloadedList.Count;
			}
		}

		/// <summary>
		/// Property allows user to set our local DBProperties instance if needed by other
		/// data access classes in this library.
		/// </summary>
		public DBProperties DbProperties
		{
			set
			{
				_dbProps=value;
			}
		}

		/// <summary>
		/// Cleans up after a sync process completes.
		/// </summary>
		/// <returns>True if table cleanup completed successfully.  Else, false is returned
		/// if there was nothing to clean up, or on error.</returns>
		public bool CompleteSyncProcess()
		{
			bool setToSyncRowUpdated=false;

			// A Disabled database returns false without touching the table. GetToSync and
			// DeletePreloadedCategory throw in the same situation.
			if(_dbProps.SyncState != DBProperties.DbState.Disabled)
			{
				using (var conn = new SqlCeConnection(_dbProps.GetConString()))
				{
					using (var cmd = new SqlCeCommand(galvatra_sql.PreloadedCategorySyncCleanup, conn))
					{
						cmd.CommandType = CommandType.Text;

						try
						{
							conn.Open();

							//Update the records and if we've made even one change, go ahead
							//and complete the process.
							setToSyncRowUpdated=(cmd.ExecuteNonQuery()>0);

						}
						catch (SqlCeException sqlExc)
						{
							if (_dbProps.LogErrors)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryDataAccert, sqlExc.ToString());
							}
						}
						catch (Exception exc)
						{
							if (_dbProps.LogErrors)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryDataAccert, exc.ToString());
							}
						}
					}
				}
			}

			return setToSyncRowUpdated;
		}

		/// <summary>
		/// Alternate entry point into this class for an administrative add-category request.
		/// This method calls our local private db category (name) creation method.  If the
		/// category name does not exist, a new record is created and added to our local category
		/// name list and marked as a new record using the NewRecToCloud SettingSyncState.
		/// If the name exists and is active, the record is marked as updated.
		/// </summary>
		/// <param name="CategoryName">String holding the category name to create.</param>
		/// <param name="LocationID">String value of the location ID.</param>
		/// <param name="newItemIndexInList">Used to get the index of the item record if added
		/// to our local list.  If not added because the record already exist, or an error, -1
		/// is returned.</param>
		/// <returns>True if record added or already exists; false otherwise.</returns>
		public bool CreatePreloadedCategory(string CategoryName, string LocationID, ref int newItemIndexInList)
		{
			// New categories are accepted only when sync is fully Enabled.
			if(_dbProps.SyncState==DBProperties.DbState.Enabled)
			{
				//1) See if Category name is valid.
				if(validateCategoryName(CategoryName))
				{
					// An ID of 0 tells createNewCategory to look up an existing ID or generate a
					// new one.
					return createNewCategory(0, CategoryName, LocationID,
						SettingSyncState.NewRecToCloud, out newItemIndexInList);
				}
			}

			return false;
		}

		/// <summary>
		/// Deletes the specified category from the db.  Supports multiple-pass execution to remove
		/// the category record or records from the EmployeeSwipeCategory if it's thee first time,
		/// and if need be tbPreloadedCategory records if try.  The function accepts the category
		/// object, and a ref-based byte for the selected IssueID which is initially passed as None.
		/// If no issues are found, the category record is deleted.
		/// </summary>
		/// <param name="CategoryObj">PreloadCategory data.</param>
		/// <param name="IssueIDFound">byte where the first time in must be passed as None issue ID
		/// value.  If there is an issue, the issue is returned in this byte.</param>
		/// <param name="ResolveFoundIsse">Optional bool passed to indicate the user is executing the
		/// method resolving a previosly found match issue.</param>
		/// <returns>True if Category deleted; false otherwise.</returns>
		public bool DeletePreloadedCategory(PreloadedCategory CategoryObj, ref byte IssueIDFound,
			bool ResolveFoundIsse = false)
		{
			bool deleted=false;

			// Unlike the other entry points, which return false, this one throws when the database
			// is not Enabled.
			if(_dbProps.SyncState != DBProperties.DbState.Enabled)
				throw new ApplicationException("DbState is currently DISABLED.");

			using (var conn = new SqlCeConnection(_dbProps.GetConString()))
			{
				try
				{
					conn.Open();

					//A) On the 1st attempt, see if there is an EmployeeSwipeCategory record.
					if(IssueIDFound==(byte)CategoryIssueID.None)
					{
						using (var cmd=new SqlCeCommand(galvatra_sql.getEmpSwipeCategoryCount + CategoryObj.CategoryID.ToString(), conn))
						{
							var scalarResult = cmd.ExecuteScalar();

							if (scalarResult != null && scalarResult is Int32 && (Int32)scalarResult > 0)
							{
								//Records were found; see if this category is new and not yet synced, and
								//whether it can still be deleted.
								if(CategoryObj.SyncState==SettingSyncState.NewRecToCloud
									|| CategoryObj.SyncState==SettingSyncState.NewRecWUpdateToCloud)
								{
									// This value is returned unchanged when the deletable check
									// does not yield byte 0. Branch B then does not match it, so
									// it is handled by branch C.
									IssueIDFound=(byte)CategoryIssueID.NewOrUpdatedNotSyncedWRecords;
									cmd.CommandText=galvatra_sql.categoryIsDeletable + CategoryObj.CategoryID.ToString();
									scalarResult=cmd.ExecuteScalar();

									// The result must be a byte equal to 0. Any other type, or a
									// null, leaves the NewOrUpdatedNotSyncedWRecords issue in
									// place.
									if (scalarResult != null && scalarResult is byte && (byte)scalarResult == 0)
									{
										//It is deletable using the CategoryID; so set local object SyncState and
										//grab the Issue ID to return to the user.
										CategoryObj.SyncState = SettingSyncState.Complete;
										// A new, unsynced category that the deletable check
										// accepts is downgraded to RecordsFound and marked
										// Complete. On the resolving pass, Complete makes
										// setDeleteCategoryQuery take the mark-as-deleted branch
										// instead of the hard delete.
										IssueIDFound = (byte)CategoryIssueID.RecordsFound;
									}
								}
								else
								{
									IssueIDFound=(byte)CategoryIssueID.RecordsFound;
								}
								
								return false;
							}
						}

						//2) Check for EmployeeSwipeCategoryAssc records.
						using (var cmd=new SqlCeCommand(galvatra_sql.getEmpSwipeCatAssociationCount + CategoryObj.CategoryID.ToString(), conn))
						{
							var scalarResult=cmd.ExecuteScalar();

							if (scalarResult != null && scalarResult is Int32 && (Int32)scalarResult > 0)
							{
								// The first pass reaches this point only with IssueIDFound still
								// None (0), so the value returned here is
								// CategoryAssociationsFound (1). Because it is not RecordsFound, a
								// later call passing it back skips branch B and goes to branch C,
								// which deletes only when ResolveFoundIsse is true.
								IssueIDFound = (byte)(IssueIDFound + ((byte)CategoryIssueID.CategoryAssociationsFound));
								return false;
							}
						}

						//99) If neither found, proceed with deleting the category itself.
					}
					//B) If returning from first delete attempt, and prior issue was found,
					//   ONLY continue if user has selected to ResolveFoundIsse.
					else if(IssueIDFound==(byte)CategoryIssueID.RecordsFound)
					{
						if (!ResolveFoundIsse)
						{
							return false;
						}

						using (var cmd=new SqlCeCommand(galvatra_sql.getEmpSwipeCatAssociationCount + CategoryObj.CategoryID.ToString(), conn))
						{
							var scalarResult=cmd.ExecuteScalar();

							if (scalarResult != null && scalarResult is Int32 && (Int32)scalarResult > 0)
							{
								//Flag the category associations in addition to the records issue.
								IssueIDFound = (byte)(IssueIDFound +
									((byte)CategoryIssueID.CategoryAssociationsFound));
								return false;
							}
						}

						//99) If neither found, proceed with deleting the category itself.
					}
					//C) If returning from 1st or 2nd attempt, and we are still getting IssueIDFound as non-None
					//   then the user must resolve the issue.
					else if(!ResolveFoundIsse)
					{
						return false;
					}

					//99) No matching records found, can proceed with deletion.

					using (var trans=conn.BeginTransaction())
					{
						using (var cmd=new SqlCeCommand("", conn, trans))
						{
							cmd.CommandType=CommandType.Text;

							setDeleteCategoryQuery(cmd, CategoryObj);
							deleted=(cmd.ExecuteNonQuery()>0);

							if(deleted)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryDeleteAccert, "Pre-loaded Category Record Removed Completely");

								// Associations are re-pointed only when bit 1 was part of the
								// issue value passed in. The same transaction covers them, so they
								// commit or roll back together with the category delete.
								if((IssueIDFound & (byte)CategoryIssueID.CategoryAssociationsFound) > 0)
								{
									cmd.Parameters.Clear();
									cmd.CommandText=galvatra_sql.updatePreloadCatEmpSwipeAssocCategory;
									cmd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)SettingSyncState.AssocRecsUnsingedCategoryID;
									cmd.Parameters.Add("@OldCategoryID", SqlDbType.SmallInt).Value=CategoryObj.CategoryID;
									cmd.Parameters.Add("@LocationID", SqlDbType.Int).Value=_dbProps.LocationID;

									cmd.ExecuteNonQuery();
								}

								// Entries are removed by ID, so any duplicate entries with that ID
								// are removed as well.
								if(preloadedList != null && preloadedList.Count > 0)
								{
									preloadedList.RemoveAll(x => x.CategoryID == CategoryObj.CategoryID);
								}

								trans.Commit();
							}
						}
					}
				}
				catch (SqlCeException sqlExc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.PreLoadCategoryDeleteErrorAccert, sqlExc.ToString());
					}
					deleted=false;
				}
				catch (Exception exc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.PreLoadCategoryDeleteErrorAccert, exc.ToString());
					}
					deleted=false;
				}
			}

			// Every path that does not return early ends here, including caught errors, so the
			// caller always gets None back after a delete attempt. Early returns leave the issue
			// value in place so it can be passed back on the next call.
			IssueIDFound=(byte)CategoryIssueID.None;
			return deleted;
		}

		/// <summary>
		/// Retrieves a new category object to use.
		/// </summary>
		/// <param name="ID">Dictionary index as is the primary key in the cloud.</param>
		/// <param name="Name">String for the category name.</param>
		/// <param name="syncState">SettingSyncState enumeration value.</param>
		/// <returns></returns>
		public PreloadedCategory GetPreloadCategoryObject(short ID, string Name, byte syncState)
		{
			return new PreloadedCategory(ID, Name, (SettingSyncState)syncState);
		}

		/// <summary>
		/// Retrieves a copy of the requested PreloadCategory.
		/// </summary>
		/// <param name="index">Index of item to copy and return.</param>
		/// <returns></returns>
		public PreloadedCategory GetObjectCloneFromList(short index)
		{
			// A new object is built from the stored fields, so changing the copy does not change
			// the listed entry.
			return new PreloadedCategory(preloadedList[index].CategoryID,
				preloadedList[index].CategoryName, preloadedList[index].SyncState);
		}

		/// <summary>
		/// Returns an array of pre-loaded category objects which need synchronized.  Records which are new
		/// records (NewRecToCloud) or existing recodds that have been updated (UpdateToCloud) and are marked
		/// for deleted (DeleteToCloud).
		/// </summary>
		/// <returns>PreloadedCategory[] if there are records to sync; null if not.  Throws Application Exception
		/// if the syncState is disabled in the DBProperty object.</returns>
		public PreloadedCategory[] GetToSync()
		{
			//Require that the DBState is not Disabled.  If it is, throw exception.
			if(_dbProps.SyncState != DBProperties.DbState.Disabled)
			{
				using (var conn = new SqlCeConnection(_dbProps.GetConString()))
				{
					using(var cmd=new SqlCeCommand(galvatra_sql.checkTbPreloadCategoryIfAnySyncRecs, conn))
					{
						cmd.CommandType=CommandType.Text;

						try
						{
							conn.Open();

							if(cmd.ExecuteNonQuery()>0)
							{
								cmd.CommandText=galvatra_sql.getTbPreloadCategorySetToSyncRecords;
								List<PreloadedCategory> records=null;

								using(var reader=cmd.ExecuteReader())
								{
									// The list is created only when the first row is read, so no
									// matching rows gives null rather than an empty array.
									if(reader.Read())
									{
										records=new List<PreloadedCategory>();
										records.Add(new PreloadedCategory(reader.GetInt16(0), reader.GetString(1), (SettingSyncState)reader.GetByte(2)));

										while(reader.Read())
										{
											records.Add(new PreloadedCategory(reader.GetInt16(0), reader.GetString(1), (SettingSyncState)reader.GetByte(2)));
										}
									}
								}

								if(records!=null)
								{
									return records.ToArray();
								}
							}
						}
						catch (SqlCeException sqlExc)
						{
							if (_dbProps.LogErrors)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryGetToSyncAccert, sqlExc.ToString());
							}
						}
						catch (Exception exc)
						{
							if (_dbProps.LogErrors)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryGetToSyncAccert, exc.ToString());
							}
						}
					}
				}
			}
			else
			{
				throw new ApplicationException("DbState is currently DISABLED.");
			}

			return null;
		}

		/// <summary>
		/// Populates our preloaded category list with category records.  If some records have been
		/// marked for deletion but the deletion has not yet been completed, or are waiting for data
		/// synchronization, we can specify a speacial mode to load up the list with just
		/// category records that are marked for deletion, but the synchrnoization has not completed.
		/// </summary>
		/// <param name="loadInactiveRecordsOnly">Boolean flag indicating whether to load only the inactive records:
		/// SettingSyncState.DeleteToCloud and the SettingSyncState.DoNotSyncRecord flags on the Category records.</param>
		/// <returns>True if the records were retrieved; false otherwise.</returns>
		public bool LoadPreloadedCategories(bool loadInactiveRecordsOnly = false)
		{
			// A second load in the same mode keeps the list as it is. Switching modes clears the
			// list and reloads it with the other set of records.
			if (listFilled)
			{
				//If the list was already loaded in the requested mode, there is nothing to do.
				if(inactiveListFlagLoaded==loadInactiveRecordsOnly)
					return true;

				//Otherwise, reload the list.
                preloadedList.Clear();
			}
			else
			{
				// The list is created on the first load only. Until then the indexer returns null
				// and Count returns 0.
				preloadedList = new List<PreloadedCategory>();
			}

			//Set the flag indicating how this records were loaded.
			inactiveListFlagLoaded=loadInactiveRecordsOnly;

			// A load that failed is not kept as filled, so the next call loads again.
			listFilled=retrieveCategoryTableRecords(loadInactiveRecordsOnly);
			return listFilled;
		}

		/// <summary>
		/// Sets the sync flag on preloaded Category records, and does not return until all the records
		/// are set.  This can be run from the caller within a thread.
		/// </summary>
		/// <param name="CategoryRecords">Array of PreloadedCategory objects to set to sync from our
		/// library who've had their SyncState changed.</param>
		public void SetToSync(PreloadedCategory[] CategoryRecords)
		{
			//Sanity check.
			if (CategoryRecords == null || CategoryRecords.Length == 0)
			{
				return;
			}

			using (var conn = new SqlCeConnection(_dbProps.GetConString()))
			{
				try
				{
					conn.Open();

					using (var trans=conn.BeginTransaction())
					{
						//Insert Category record.
						using (var ins = new SqlCeCommand(galvatra_sql.insertCategoryRecord, conn, trans))
						{
							//Create category name (AKA item's SortOrder since we're using same sort names column in ePunch tables. (450-4041))
							using (var cmd = new SqlCeCommand(galvatra_sql.setSwipeCategorySortOrders, conn, trans))
							{
								//Update Category record.
								using (var upc = new SqlCeCommand(galvatra_sql.updateCategorySyncField, conn, trans))
								{
									ins.CommandType = CommandType.Text;
									cmd.CommandType = CommandType.Text;
									upc.CommandType = CommandType.Text;

									//We'll use the same param names and structures for each insert, update and delete.
									ParameterIndexes paramUpdateSortOrderIndexes = getSortCategoryParameters(cmd);
									ParameterIndexes paramInsertCategoryIndexes = getInsertPreloadParameters(ins);
									ParameterIndexes paramUpdatePreloadCategoryIndexes = getUpdatePreloadParameters(upc);
									bool executed;

									foreach (PreloadedCategory category in CategoryRecords)
									{
										switch (category.SyncState)
										{
											//A) If a new record, insert it and then set its sort order.
											case SettingSyncState.NewRecToCloud:
											case SettingSyncState.NewRecWUpdateToCloud:

												// The three commands are built once with fixed
												// parameter slots and reused for every category.
												// Only the values change on each pass.
												updateInsertPreloadParameters(ins, category, paramInsertCategoryIndexes, true);

												GalvatraVmLibrary.ExecuteOnce(() =>
												{
													ins.ExecuteNonQuery();
												}, out executed);

												// When ExecuteOnce reports that the insert
												// did not run, the sort-order update for that
												// category is skipped as well.
												if (!executed)
													continue;

												updateSortCategoryParameters(cmd, category, paramUpdateSortOrderIndexes);

												cmd.ExecuteNonQuery();
												continue;

											//B) If an existing record has been updated, update it or insert it if missing.
											case SettingSyncState.UpdateToCloud:
												updateSortCategoryParameters(cmd, category, paramUpdateSortOrderIndexes);

												// A zero row count means the record is not in the
												// local table yet, so it is inserted instead.
												if(cmd.ExecuteNonQuery()==0)
												{
													updateInsertPreloadParameters(ins, category, paramInsertCategoryIndexes, true);

													GalvatraVmLibrary.ExecuteOnce(() =>
													{
														ins.ExecuteNonQuery();
													}, out executed);
												}
												continue;

											//C) If an existing record has been marked to delete, update it or insert it if missing.
											case SettingSyncState.DeleteToCloud:
												updateUpdatePrelodParameters(upc, category, paramUpdatePreloadCategoryIndexes);

												//Nothing was updated, so insert the record instead.
												if (upc.ExecuteNonQuery() == 0)
												{
													// Records marked for deletion are inserted with
													// false in the bit field, while the other inserts
													// pass true.
													updateInsertPreloadParameters(ins, category, paramInsertCategoryIndexes, false);

													GalvatraVmLibrary.ExecuteOnce(() =>
													{
														ins.ExecuteNonQuery();
													}, out executed);
												}

												continue;

											//D) Records with any otehr state value do not need synchronzied.
											default:
												continue;
										}

									}
								}
							}
						}
						
						// The commit happens only after every record has been handled. Any
						// exception is logged and rethrown before this point, so the transaction
						// is disposed without a commit and none of the batch is kept.
						trans.Commit();
					}
				}
				catch (SqlCeException sqlExc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.PreLoadCategoryDataThreadAccert, sqlExc.ToString());
					}
					throw;
				}
				catch (Exception exc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.PreLoadCategoryDataThreadAccert, exc.ToString());
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Updates the specified category record in the local list and database table.
		/// </summary>
		/// <param name="CategoryObj">Category record to use for ID, Name and SyncState.</param>
		/// <param name="updatedItemIndexInList">If changed, this will hold the newly changed
		/// index in our new list.</param>
		/// <returns>True on success; false otherwise.</returns>
		public bool UpdatePreloadedCategory(PreloadedCategory CategoryObj, ref int updatedItemIndexInList)
		{
			if(_dbProps.SyncState==DBProperties.DbState.Enabled)
			{
				// Only Enabled state allows the update. Otherwise false is returned without
				// validating the name.
				return updatePreloadedCategory(CategoryObj, ref updatedItemIndexInList);
			}

			return false;

		}

		internal bool executePreLoadedCategorySQL(string funcName, ref SqlCEParam[] parameters, bool isProc=false, string errorName=null)
		{
			return _dbProps.executeDbNonQuery(funcName, isProc, errorName, parameters);
		}

		/// <summary>
		/// Quick private method which is used in both instances a new local or cloud record is
		/// added to our Category table.  This uses the LastCategoryID from the database and
		/// the first character of the new category name to build the new category ID.
		/// This way in a future sync we don't trounce new categories over existing ones.
		/// </summary>
		/// <param name="cn">SqlCeConnection</param>
		/// <param name="category"></param>
		/// <returns></returns>
		private short updateCategoryNamesToSetRank(SqlCeConnection cn, string category, SqlCeTransaction tran)
		{
			short lastPreloadID=0;
			short rankByCategoryName=0;

			using(var cmd=new SqlCeCommand(galvatra_sql.getDbVarLastPreloadCategory, cn, tran))
			{
				cmd.CommandType=CommandType.Text;
				cmd.Parameters.Add("@VarName", SqlDbType.NVarChar, 50).Value=PreloadedList.SQLParserParts.LastCategoryID.ToString();

				try
				{
					object id=cmd.ExecuteScalar();

					if(id!=null)
					{
						// The stored value is the last ID handed out, so the next ID is one more
						// than it. When no variable row exists, the method returns 0, which
						// createNewCategory treats as an error.
						lastPreloadID=(short)(Convert.ToInt16(id)+1);

						//We can only have under 1k categories in the client.
						if(lastPreloadID < 1000)
						{
							//rankByCategoryName is the vaue stored in the category's table's SortOrder
							//field.
							rankByCategoryName=Convert.ToInt16(String.Format("{0}{1:000}",
								Math.Max(0, Math.Min(char.ToUpperInvariant(category[0]) - 'A', 31)), lastPreloadID));

							//Update the Db variable holding the LastPreloadedCategory ID value for
							//future incremental use.
							cmd.CommandText=String.Concat(galvatra_sql.updateDbVarLastPreloadCategory,
								lastPreloadID.ToString(), galvatra_sql.updateDbVarLastPrelLocationClause);
							cmd.ExecuteNonQuery();
						}
						else
						{
							// This exception is caught by the handlers below, so the caller sees a
							// return value of 0 instead of the exception.
							throw new ApplicationException("Only 999 pre-loaded categories allowed.");
						}
					}
				}
				catch (SqlCeException sqlExc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.CategoryNamesTableDataAccert, sqlExc.ToString());
					}
				}
				catch (Exception exc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.CategoryNamesTableDataAccert, exc.ToString());
					}
				}
			}

			// The return value is 0 when no variable row is found or on any caught error. Callers
			// must treat a value of 0 or less as a failure.
			return rankByCategoryName;
		}

		/// <summary>
		/// Inserts a new category name into our preloaded category dictionary table
		/// and sorts the category names.
		/// </summary>
		/// <param name="CategoryName">String value for the new category stored in the db table.</param>
		/// <param name="LocationID">String value of location ID passed-in by caller to allow us to
		/// insert cloud-synced records in local db using original location value.</param>
		/// <param name="newItemIndexInList">Passed-by-ref int value showing where the new item was added
		/// in the current dictionary, or -1 if duplicate exists, aor if an error occurred.</param>
		/// <returns></returns>
		private bool createNewCategory(short ID, string CategoryName, string LocationID,
			SettingSyncState syncState, out int newItemIndexInList)
		{
			bool newItemAdded=false;
			bool matchFound=false;
			newItemIndexInList=-1;

			using (var conn = new SqlCeConnection(_dbProps.GetConString()))
			{
				try
				{
					conn.Open();

					using (var trans=conn.BeginTransaction())
					{
						// The name is placed inside a quoted SQL literal that the query text
						// opens, so each single quote is doubled to keep it part of the name. For
						// example, O'Neil becomes O''Neil.
						using (var cmd=new SqlCeCommand(galvatra_sql.cattableRankIfCategoryExists + CategoryName.Replace("'", "''") + "'", conn, trans))
						{
							cmd.CommandType=CommandType.Text;

							//1) Use the existing record's ID if the category name is already in the table.
							using (var reader=cmd.ExecuteReader(CommandBehavior.SingleResult))
							{
								if (reader.Read())
								{
									// A match on an inactive record is rejected here rather than
									// reactivated. The exception is logged and rethrown to the
									// caller.
									if(Convert.ToBoolean(reader[galvatra_sql.catTableInactiveRecCol]))
										throw new ArgumentException("Category exists but is currently disabled.");
									
									matchFound=true;
									ID = Convert.ToInt16(reader[galvatra_sql.catTableCategoryIDCol]);
									// When the name already exists, the existing ID is reused and
									// the record is marked as updated rather than new, whatever
									// sync state the caller passed in.
									syncState = SettingSyncState.UpdateToCloud;
								}
							}

							//2) If we didn't get an ID from database-match, create category name, and sort value.
							if (ID == 0)
							{
								ID=updateCategoryNamesToSetRank(conn, CategoryName, trans);

								// A value of 0 or less here means the next ID could not be
								// produced. Throwing ends the transaction without a commit.
								if(ID <= 0)
									throw new ExternalException("Error retrieving next preload catergory ID.");
							}

							//3) Add new record, or update the existing one.
							cmd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)syncState;
							cmd.Parameters.Add("@CategoryID", SqlDbType.SmallInt).Value=ID;

							if (matchFound)
								cmd.CommandText=galvatra_sql.insertOrUpdateCategoryByRank;
							else
							{
								// The name parameter is added only for a brand-new record. The
								// update-by-rank query needs just the ID and the sync state.
								cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 20).Value=CategoryName;
								cmd.CommandText=galvatra_sql.insertCategoryWithRank;
							}

							//4) Save the new or updated record.
							bool executed;
							GalvatraVmLibrary.ExecuteOnce(() =>
							{
								cmd.ExecuteNonQuery();
							}, out executed);
							newItemAdded=executed;

							//Update our local list to hold the new record, but only if it already was loaded.
							//BinarySearch to find position and insert there to maintain sorting by category name.
							if (executed && preloadedList != null)
							{
								int position = 0;
								var cat = new PreloadedCategory(ID, CategoryName, syncState);

								// BinarySearch requires preloadedList to be kept sorted by
								// listComparer. Every insert in this class goes through this
								// search to preserve that order.
								position = preloadedList.BinarySearch(cat, listComparer);
								// A non-negative result means an equal entry is already listed,
								// for example when an existing name was matched. In that case
								// nothing is inserted and newItemIndexInList stays -1.
								if (position < 0) //Not found. Use bitwise complement operator to get insert index.
								{
									// A negative result is the bitwise complement of the insert
									// point. For example, -3 becomes index 2, just ahead of the
									// first larger item.
									newItemIndexInList = ~position;
									preloadedList.Insert(newItemIndexInList, cat);
								}
							}
						}

						trans.Commit();
					}
				}
				catch (SqlCeException sqlExc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.PreLoadCategoryCreateAccert, sqlExc.ToString());
					}
					throw;
				}
				catch (Exception exc)
				{
					if (_dbProps.LogErrors)
					{
						GalvatraVmLibrary.LogError(_dbProps.LogFileName,
							EventLogType.PreLoadCategoryCreateAccert, exc.ToString());
					}
					throw;
				}
			}

			return newItemAdded;
		}

		/// <summary>
		/// Retrieves our pre-loaded Category data from the local database table,
		/// and adds it to the list.  User can specify if we should load a select-set
		/// of records or not in parameter which will load onlly record to be deleted,
		/// or those that didn't complete sync.
		/// </summary>
		/// <param name="loadInactiveRecordsOnly">Boolean flag indicating if we should
		/// return all rows, or just those signified to delete or don't sync.</param>
		/// <returns>True on success, false otherwise.</returns>
		private bool retrieveCategoryTableRecords(bool loadInactiveRecordsOnly)
		{
			bool itemsRetrieved=false;

			using (var conn = new SqlCeConnection(_dbProps.GetConString()))
			{
				string sql = galvatra_sql.selCategoryRecs + galvatra_sql.tblCategory;
				string append;

				//Select either the active records, or just the inactive ones.
				if (!loadInactiveRecordsOnly)
				{
					append = galvatra_sql.wcConcatActiveClause;
				}
				else
				{
					append = galvatra_sql.wcInactiveClause;
				}

				using (var cmd = new SqlCeCommand(sql + append + galvatra_sql.selCatIDMainSortClausePart, conn))
				{
					cmd.CommandType = CommandType.Text;

					try
					{
						conn.Open();

						using (var reader = cmd.ExecuteReader())
						{
							//Populate local name/value dictionary list.
							if (reader.Read())
							{
								// Column positions are looked up once by name and reused for every
								// row.
								int catIdIndex = reader.GetOrdinal(galvatra_sql.catTableCategoryIDCol);
								int catRankValIndex = reader.GetOrdinal(galvatra_sql.catTableCategoryNameCol);
								int catSyncOrdIndex = reader.GetOrdinal(galvatra_sql.catTableSyncStatefCol);

								preloadedList.Add(new PreloadedCategory(reader.GetInt16(catIdIndex),
									reader.GetString(catRankValIndex), (SettingSyncState)reader.GetByte(catSyncOrdIndex)));

								while (reader.Read())
								{
									preloadedList.Add(new PreloadedCategory(reader.GetInt16(catIdIndex),
										reader.GetString(catRankValIndex), (SettingSyncState)reader.GetByte(catSyncOrdIndex)));
								}

								listHasRecords = true;
							}
							else
							{
								//Release the previous query before updating the connection.
								reader.Close();

								//Only if we're loading the full category-name list should we check for the
								//initial default value.
								if (!loadInactiveRecordsOnly)
								{
									//Check to see if we need to record the default preloaded category value for
									//version 2.8.1+. (450-3953)
									if (_dbProps.SyncState!=DBProperties.DbState.Disabled)
									{
										cmd.CommandText = galvatra_sql.insertLocalDefaultPreloadedCategories;

										// The default categories are seeded only when the table is
										// empty, the full list is requested, and sync is not
										// Disabled. The two entries are added to the list one at a
										// time, each only after its own insert succeeds.
										if (cmd.ExecuteNonQuery() > 0)
										{
											preloadedList.Add(new PreloadedCategory(1, "IN/BREAK", SettingSyncState.NewRecToCloud));

											cmd.CommandText = galvatra_sql.insertLocalPreloadedLocationKey;
											listHasRecords = (cmd.ExecuteNonQuery() > 0);

											if (listHasRecords)
											{
												preloadedList.Add(new PreloadedCategory(2, "PRELOADED", SettingSyncState.NewRecToCloud));
											}
										}
									}
								}
							}

							// Success means the query ran, so an empty table still returns true.
							// listHasRecords separately records whether any rows exist.
							itemsRetrieved=true;
						}
					}
					catch (SqlCeException sqlExc)
					{
						if (_dbProps.LogErrors)
						{
							GalvatraVmLibrary.LogError(_dbProps.LogFileName,
								EventLogType.PreloadListDataAccert, sqlExc.ToString());
						}
					}
					catch (Exception exc)
					{
						if (_dbProps.LogErrors)
						{
							GalvatraVmLibrary.LogError(_dbProps.LogFileName,
								EventLogType.PreloadListDataAccert, exc.ToString());
						}
					}
				}
			}

			return itemsRetrieved;
		}

		/// <summary>
		/// Private method which sets the delete query and its parameters.  Records not yet
		/// synced are deleted using their own sync state; other records are marked for deletion.
		/// </summary>
		/// <param name="del">SqlCeCommand object to update.</param>
		/// <param name="category">The Category object to delete.</param>
		private void setDeleteCategoryQuery(SqlCeCommand del, PreloadedCategory category)
		{
			// Records never synced are hard-deleted using their own sync state. Every other record
			// is only flagged DeleteToCloud so the deletion can still reach the cloud.
			if(category.SyncState==SettingSyncState.NewRecToCloud
				|| category.SyncState==SettingSyncState.NewRecWUpdateToCloud)
			{
				del.CommandText=galvatra_sql.deleteCategory;
				del.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)category.SyncState;
			}
			else
			{
				del.CommandText=galvatra_sql.markCategoryDeleted;
				del.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)SettingSyncState.DeleteToCloud;
			}

			del.Parameters.Add("@CategoryID", SqlDbType.SmallInt).Value=category.CategoryID;
			del.Parameters.Add(galvatra_sql.deleteCategoryNameParam, SqlDbType.NVarChar, 20).Value=category.CategoryName;
		}

		/// <summary>
		/// Private method which sets the indexes for the three parameters needed
		/// to update the SortOrder field on Category records.  This method must be called
		/// before calling the updateSortCategoryParameters method.
		/// </summary>
		/// <param name="upd">SqlCeCommand object to update.</param>
		/// <returns>The parameter indexes.</returns>
		private ParameterIndexes getSortCategoryParameters(SqlCeCommand upd)
		{
			ParameterIndexes parIndex=new ParameterIndexes();

			upd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)0;
			// Each index matches the position in which its parameter is added. Reordering the Add
			// calls requires updating the indexes too.
			parIndex.lastUserUpdateIndex = 0;

			var textParam = upd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 20);
			parIndex.categoryNameIndex = 1;

			var recIDParam = upd.Parameters.Add("@CategoryID", SqlDbType.SmallInt);
			parIndex.recIDIndex = 2;

			return parIndex;
		}

		/// <summary>
		/// Private method which sets the indexes for the four parameters needed
		/// to insert the Category records.  This method must be called before calling
		/// the updateInsertPreloadParameters method.
		/// </summary>
		/// <param name="upd">SqlCeCommand object to update.</param>
		/// <returns>The parameter indexes.</returns>
		private ParameterIndexes getInsertPreloadParameters(SqlCeCommand upd)
		{
			ParameterIndexes parIndex=new ParameterIndexes();

			upd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)0;
			parIndex.lastUserUpdateIndex = 0;

			var textParam = upd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 20);
			parIndex.categoryNameIndex = 1;

			var recIDParam = upd.Parameters.Add("@CategoryID", SqlDbType.SmallInt);
			parIndex.recIDIndex = 2;

			var excludeFromSync = upd.Parameters.Add("@excludeFromSync", SqlDbType.Bit);
			// Only the insert command has a fourth parameter. otherFieldIndex is set here and
			// nowhere else, so updateInsertPreloadParameters must be given these indexes.
			parIndex.otherFieldIndex = 3;

			return parIndex;
		}


		/// <summary>
		/// Private method which sets the indexes for the three parameters needed
		/// to update Category records.  This method must be called before calling
		/// the updateUpdatePrelodParameters method.
		/// </summary>
		/// <param name="upd">SqlCeCommand object to update.</param>
		/// <returns>The parameter indexes.</returns>
		private ParameterIndexes getUpdatePreloadParameters(SqlCeCommand upd)
		{
			ParameterIndexes parIndex=new ParameterIndexes();

			upd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)0;
			parIndex.lastUserUpdateIndex = 0;

			var textParam = upd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 20);
			parIndex.categoryNameIndex = 1;

			var recIDParam = upd.Parameters.Add("@CategoryID", SqlDbType.SmallInt);
			parIndex.recIDIndex = 2;

			return parIndex;
		}

		/// <summary>
		/// Private method which updates the parameter for the Category object with the
		/// new values.  This method must be called when inserting into the local Category
		/// table using the query prepared by the getInsertPreloadParameters method.
		/// </summary>
		/// <param name="upd">SqlCeCommand object to update.</param>
		/// <param name="category">The Category object with the new setting values.</param>
		/// <param name="parIndex">The parameter indexes for the category name, categoryID and
		/// the bit field.</param>
		/// <param name="stateInSync">Value for the bit field.</param>
		private void updateInsertPreloadParameters(SqlCeCommand upd, PreloadedCategory category,
			ParameterIndexes parIndex, bool stateInSync=true)
		{
			upd.Parameters[parIndex.categoryNameIndex].Value=category.CategoryName;
			upd.Parameters[parIndex.recIDIndex].Value=category.CategoryID;
			// The bit field receives the stateInSync argument as passed.
			upd.Parameters[parIndex.otherFieldIndex].Value=stateInSync;
		}

		/// <summary>
		/// Private method which updates the parameter for the Category object with the
		/// new values.  This method must be called when updating the local Category
		/// table using the query prepared by the getSortCategoryParameters method.
		/// </summary>
		/// <param name="upd">SqlCeCommand object to update.</param>
		/// <param name="category">The Category object with the new setting values.</param>
		/// <param name="parIndex">The parameter indexes for the category name and categoryID.</param>
		private void updateSortCategoryParameters(SqlCeCommand upd, PreloadedCategory category,
			ParameterIndexes parIndex)
		{
			upd.Parameters[parIndex.categoryNameIndex].Value=category.CategoryName;
			upd.Parameters[parIndex.recIDIndex].Value=category.CategoryID;
		}

		/// <summary>
		/// Private method which updates the parameter for the Category object with the
		/// new values.  This method must be called when updating the local Category
		/// table using the query prepared by the getUpdatePreloadParameters method.
		/// </summary>
		/// <param name="upd">SqlCeCommand object to update.</param>
		/// <param name="category">The Category object with the new setting values.</param>
		/// <param name="parIndex">The parameter indexes for the category name and categoryID.</param>
		private void updateUpdatePrelodParameters(SqlCeCommand upd, PreloadedCategory category,
			ParameterIndexes parIndex)
		{
			upd.Parameters[parIndex.categoryNameIndex].Value=category.CategoryName;
			upd.Parameters[parIndex.recIDIndex].Value=category.CategoryID;
		}

		private bool updatePreloadedCategory(PreloadedCategory category, ref int updatedItemIndexInList)
		{
			bool itemUpdated=false;
			var currSyncState=category.SyncState;
			// The sync state is set before the parameters are built so the update query carries
			// UpdateToCloud, or NewRecWUpdateToCloud for a record the cloud has not had yet. The
			// saved state is restored when no row is updated.
			category.SyncState=(currSyncState==SettingSyncState.NewRecToCloud || currSyncState==SettingSyncState.NewRecWUpdateToCloud)
				? SettingSyncState.NewRecWUpdateToCloud : SettingSyncState.UpdateToCloud;

			//Validate our mandatory name field (per category record).
			if(validateCategoryName(category.CategoryName))
			{
				using (var conn = new SqlCeConnection(_dbProps.GetConString()))
				{
					//See if a record with this name exists in an inactive state under a different ID.
					using (var cmd = new SqlCeCommand(galvatra_sql.getInactiveCategoryRecord, conn))
					{
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 20).Value = category.CategoryName;

						try
						{
							conn.Open();

							using (var reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
							{
								if (reader.Read())
								{
									int resultCatID = Convert.ToInt32(reader[galvatra_sql.catTableCategoryIDCol]);
									bool resultInactive = Convert.ToBoolean(reader[galvatra_sql.catTableInactiveRecCol]);

									if (resultInactive)
									{
										// An inactive record with the same name blocks the rename
										// only when it belongs to a different category. Renaming
										// an inactive record itself is allowed.
										if (resultCatID != category.CategoryID)
											throw new ArgumentException("Category exists but is currently disabled.");
									}
								}
							}

							cmd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value=(byte)category.SyncState;
							cmd.Parameters.Add("@CategoryID", SqlDbType.SmallInt).Value=category.CategoryID;
							cmd.CommandText=galvatra_sql.updateCategoryByName;

							itemUpdated=cmd.ExecuteNonQuery()>0;

							//Update our local list if we have it in local memory.
							if (itemUpdated)
							{
								// A list loaded in inactive-only mode no longer holds a record
								// once that record is updated to UpdateToCloud, so the record is
								// dropped from that list.
								if (inactiveListFlagLoaded)
								{
									//Only inactive records were loaded, so remove the now-active record from our list.
									if(preloadedList.Count > 0)
									{
										preloadedList.RemoveAll(x => x.CategoryID == category.CategoryID);
									}
								}
								else
								{
									//We loaded the active records; so we need to check to see if the list has a
									//record with this ID which we now need to replace with the new one.
									var currentItem = (preloadedList != null) ? preloadedList.FirstOrDefault(x => x.CategoryID == category.CategoryID) : null;

									if (currentItem != null)
									{
										//Only the casing of the name may differ, so just update the name.
										if (String.Equals(currentItem.CategoryName, category.CategoryName, StringComparison.OrdinalIgnoreCase))
										{
											currentItem.CategoryName = category.CategoryName;
											currentItem.SyncState = category.SyncState;
										}
										else
										{
											int position = 0;

											//Remove the record with this ID, and add it back in our list at its new sorted position.
											preloadedList.RemoveAll(x => x.CategoryID == category.CategoryID);

											//BinarySearch to find position and insert there to maintain sorting by category name.
											position=preloadedList.BinarySearch(category, listComparer);
											// When another entry compares equal, the category is
											// not re-inserted and updatedItemIndexInList keeps its
											// incoming value.
											if(position < 0) //Not found. Use bitwise complement operator to get insert index.
											{
												updatedItemIndexInList=~position;
												preloadedList.Insert(updatedItemIndexInList, category);
											}
										}
									}
								}
							}
							else
							{
								//Restore sync state if we're here since no rows were updated.
								category.SyncState = currSyncState;
							}
						}
						catch (SqlCeException sqlExc)
						{
							if (_dbProps.LogErrors)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryUpdateAccert, sqlExc.ToString());
							}
						}
						catch (Exception exc)
						{
							if (_dbProps.LogErrors)
							{
								GalvatraVmLibrary.LogError(_dbProps.LogFileName,
									EventLogType.PreLoadCategoryUpdateAccert, exc.ToString());
							}
						}
					}
				}
			}

			return itemUpdated;
		}

		/// <summary>
		/// Validates that the category name is not null and does not exceed the max name length.
		/// </summary>
		/// <param name="CategoryName">String value to validate</param>
		/// <returns>True if the name is validated; otherwise, throws exception.</returns>
		private bool validateCategoryName(string CategoryName)
		{
			// This method never returns false. Invalid names throw, and the exception is not
			// caught by the callers in this class.
			if (String.IsNullOrEmpty(CategoryName))
			{
				throw new ArgumentNullException("Employee Swipe Category name is null or empty.");
			}
			// The 20-character limit matches the NVarChar(20) size used for every category name
			// parameter.
			if (CategoryName.Length > 20)
			{
				throw new ArgumentException("CatergoryName field is defined as length of 20.");
			}
			return true;
		}
	}
}
