/*
 * Builds in-memory lookup tables of armors, weapons, their projects and saved loadouts, keyed
 * first by armature name and then by unique or loadout name. Each load coroutine lists its sources
 * on the main thread, raises jobCount under locker and queues one import job per source on
 * ThreadPool.instance. Each job imports its source, adds the result under the same lock, raises
 * the matching loaded counter and lowers jobCount, while the coroutine yields once per frame until
 * jobCount reaches zero. Workshop loading handles subscribed items one at a time, waiting on the
 * Steam download callback before reading each item's folder. The first instance persists across
 * scenes as a singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using Newtonsoft.Json;
using Rimply.Multithreading;
using Steamworks;
using System.Timers;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.Events;

public class ItemDatabase : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; later instances destroy their own game object in Awake,
	/// so static callers reach the surviving object.
	/// </summary>
	public static ItemDatabase instance;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			// Keeps the loaded dictionaries alive after the scene that loaded them unloads.
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
			// Destroys the whole game object, not just this component, so any other components on
			// a duplicate go with it.
			Destroy(gameObject);
		}
	}
	
	// Load item stuff
	public int itemsFound;
	/// <summary>
	/// Each Loaded counter rises once per finished source, including sources that failed to import
	/// or clashed with an existing key, so reaching its Found partner marks completion, not
	/// success.
	/// </summary>
	public int itemsLoaded;
	public int workshopItemsFound;
	public int workshopItemsLoaded;
	public int itemProjectsFound;
	public int itemProjectsLoaded;
	public int loadoutsFound;
	public int loadoutsLoaded;

	/// <summary>
	/// Outer key is an armature enum name and inner key the item's uniqueName; the inner
	/// dictionaries are created in the Resources pass of loadAllItemsToDictionary, so a workshop
	/// item whose armatureName has no entry throws KeyNotFoundException, which its job's catch
	/// logs.
	/// </summary>
	public Dictionary<string, Dictionary<string, Armor>> armorDictionary;
	public Dictionary<string, Dictionary<string, Weapon>> weaponDictionary;
	public Dictionary<string, Dictionary<string, ArmorProject>> armorProjectDictionary;
	public Dictionary<string, Dictionary<string, WeaponProject>> weaponProjectDictionary;
	/// <summary>
	/// Outer key is an armature enum name; inner key is the loadout file name without its
	/// extension.
	/// </summary>
	public Dictionary<string, Dictionary<string, Loadout>> loadoutDictionary;
	/// <summary>
	/// Null until InitializeLoadoutDirectory runs; GetLoadoutFileNames triggers that on first use.
	/// </summary>
	public static string loadoutDirectory;
	/// <summary>
	/// Count of queued jobs not yet finished, changed only under locker. All four load coroutines
	/// share it, so running two at once makes each wait for the other's jobs as well.
	/// </summary>
	private int jobCount;

	// Load downloaded Steam Workshop item stuff
	protected Callback<DownloadItemResult_t> m_DownloadItemResult;
	/// <summary>
	/// Written by the workshop loop and by OnDownloadItemResult; the loop keeps yielding while it
	/// stays Downloading.
	/// </summary>
	private WorkshopItemDownloadState workshopItemDownloadState;
	/// <summary>
	/// The item the workshop loop is waiting on; download results for any other ID are ignored.
	/// </summary>
	private PublishedFileId_t curWorkshopItemID;

	private void OnEnable()
	{
		// Registers the Steam download-result handler whenever the component is enabled; the
		// workshop wait can only end once this handler has run.
		m_DownloadItemResult = Callback<DownloadItemResult_t>.Create(OnDownloadItemResult);
	}

	private void OnDestroy()
	{
		// Stops the pool's worker threads so no job touches this object after it is destroyed.
		// A duplicate destroyed by Awake leaves the pool to the surviving instance.
		if ( instance == this && ThreadPool.instance != null )
			ThreadPool.instance.End();
		// Frees assets no longer referenced, such as the TextAssets returned by Resources.LoadAll
		// during loading.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Each Initialize wrapper runs its loader as a nested coroutine, so a caller yielding on it
	/// resumes only after that loader's jobCount wait ends.
	/// </summary>
	public IEnumerator InitializeItems()
	{
		yield return StartCoroutine(loadAllItemsToDictionary());
	}

	public IEnumerator InitializeWorkshopItems()
	{
		yield return StartCoroutine(loadAllWorkshopItemsToDictionary());
	}

	public IEnumerator InitializeItemProjects()
	{
		yield return StartCoroutine(loadAllItemProjectsToDictionary());
	}
	
	public IEnumerator InitializeLoadouts()
	{
		yield return StartCoroutine(loadAllLoadoutsToDictionary());
	}

	// Ref: https://stackoverflow.com/questions/5674327/unity3d-editor-window-exception-unauthorizedaccessexception/5676773#5676773
	public IEnumerator loadAllItemsToDictionary()
	{

		// You NEED this or else shit brokey in an exe
		ItemCreator.InitializeDirectory();
		
		// Replaces any earlier tables, so a repeat call reloads from scratch rather than merging.
		armorDictionary = new Dictionary<string, Dictionary<string, Armor>>();
		weaponDictionary = new Dictionary<string, Dictionary<string, Weapon>>();
		// Enum.GetValues returns values in ascending numeric order, which fixes the order sources
		// are queued in, though jobs may finish in any order.
		ItemCreator.Armature[] armatureValues = (ItemCreator.Armature[])Enum.GetValues(typeof(ItemCreator.Armature));
		ItemCreator.ItemType[] itemTypeValues = (ItemCreator.ItemType[])Enum.GetValues(typeof(ItemCreator.ItemType));

		// Two passes over every armature and item type: pass 0 reads TextAssets bundled under
		// Resources at Items/<armature>/<type> and creates the per-armature inner dictionaries,
		// and pass 1 gets file names from ItemCreator.GetItemFileNames with resourcePath false.
		// Pass 1 jobs rely on the dictionaries made in pass 0.
		for ( int resourceLoad = 0; resourceLoad < 2; resourceLoad++ )
		{
			bool resourcePath = resourceLoad == 0;

			for ( int armatureCounter = 0; armatureCounter < armatureValues.Length; armatureCounter++ )
			{
				for ( int itemTypeCounter = 0; itemTypeCounter < itemTypeValues.Length; itemTypeCounter++ )
				{
					if ( resourceLoad == 0 )
					{
						// Armors
						if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Armor )
						{
							// Initialize
							armorDictionary.Add(armatureValues[armatureCounter].ToString(), new Dictionary<string, Armor>());

							// Get files in directory
							UnityEngine.Object[] textAssets = Resources.LoadAll("Items/" + armatureValues[armatureCounter].ToString() + "/" + itemTypeValues[itemTypeCounter], typeof(TextAsset));
							// Counted as soon as sources are listed, so itemsFound runs ahead of
							// itemsLoaded while jobs are still running.
							itemsFound += textAssets.Length;

							// Load each item
							for ( int itemCounter = 0; itemCounter < textAssets.Length; itemCounter++ )
							{
								// Name, text and armature are copied into locals declared inside
								// the loop so each lambda captures its own values instead of the
								// loop counters, which would have moved on by the time the job
								// runs.
								TextAsset textAsset = (TextAsset)textAssets[itemCounter];
								string curFileName = textAsset.name;
								string curJson = textAsset.text;
								string curArmature = armatureValues[armatureCounter].ToString();
								
								// Raised before AddJob, so a job that finishes at once cannot push
								// the count below the number of unfinished jobs.
								lock ( locker )
									jobCount++;
								
								// The asset's text goes in as preloadedJsonString; pass 1 leaves
								// it out, so the import works from armature and file name alone.
								ThreadPool.instance.AddJob(() => 
									loadArmorToDictionary( curArmature, curFileName, curJson ));
							}
						}
						// Weapons
						else
						{
							// Item types other than Armor and Weapon are skipped in this pass and
							// get no inner dictionary.
							if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Weapon )
							{

								// Initialize
								weaponDictionary.Add(armatureValues[armatureCounter].ToString(), new Dictionary<string, Weapon>());

								// Get files in directory
								UnityEngine.Object[] textAssets = Resources.LoadAll("Items/" + armatureValues[armatureCounter].ToString() + "/" + itemTypeValues[itemTypeCounter], typeof(TextAsset));
								itemsFound += textAssets.Length;

								// Load each item
								for ( int itemCounter = 0; itemCounter < textAssets.Length; itemCounter++ )
								{
									TextAsset textAsset = (TextAsset)textAssets[itemCounter];
									string curFileName = textAsset.name;
									string curJson = textAsset.text;
									string curArmature = armatureValues[armatureCounter].ToString();

									lock ( locker )
										jobCount++;
									
									ThreadPool.instance.AddJob(() => 
										loadWeaponToDictionary( curArmature, curFileName, curJson ));
								}
							}
						}
					}
					else
					{
						// Get item names
						string[] items = ItemCreator.GetItemFileNames(armatureValues[armatureCounter], itemTypeValues[itemTypeCounter], resourcePath);
						// Pass 1 gets names rather than contents, so its jobs receive only the
						// armature and file name.
						itemsFound += items.Length;

						// Load each item
						for ( int itemCounter = 0; itemCounter < items.Length; itemCounter++ )
						{
							if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Armor )
							{
								lock ( locker )
									jobCount++;

								// Copied per iteration, like the pass 0 locals, so each job keeps
								// its own values.
								string curArmature = armatureValues[armatureCounter].ToString();
								string curFileName = items[itemCounter];
								
								ThreadPool.instance.AddJob(() => 
									loadArmorToDictionary( curArmature, curFileName ));
							}
							else
							{
								if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Weapon )
								{
									lock ( locker )
										jobCount++;
									
									string curArmature = armatureValues[armatureCounter].ToString();
									string curFileName = items[itemCounter];

									ThreadPool.instance.AddJob(() => 
										loadWeaponToDictionary( curArmature, curFileName ));
								}
							}
						}
					}
				}
			}
		}
		// Printed before the jobs finish; the loop below then yields a frame at a time until every
		// queued job has lowered jobCount.
		print("Items found: " + itemsFound);
		
		// Wait until all the jobs are done
		while ( jobCount > 0 )
			yield return null;
		
	}

	// Also ref: https://partner.steamgames.com/doc/features/workshop/implementation#GetAppDependencies
	public IEnumerator loadAllWorkshopItemsToDictionary()
	{
		ItemCreator.Armature[] armatureValues = (ItemCreator.Armature[])Enum.GetValues(typeof(ItemCreator.Armature));
		ItemCreator.ItemType[] itemTypeValues = (ItemCreator.ItemType[])Enum.GetValues(typeof(ItemCreator.ItemType));

		// Get all subscribed item IDs and their total count
		workshopItemsFound = (int)SteamUGC.GetNumSubscribedItems();
		// The array is sized from the subscription count and GetSubscribedItems fills it; with
		// zero subscriptions the loop does nothing and only the final jobCount wait runs.
		PublishedFileId_t[] workshopItemIDList = new PublishedFileId_t[workshopItemsFound];
		SteamUGC.GetSubscribedItems(workshopItemIDList, (uint)workshopItemsFound);

		// Iterate through each item, download if needed then add to database
		for ( int i = 0; i < workshopItemsFound; i++ )
		{
			// Save the ID
			curWorkshopItemID = workshopItemIDList[i];

			// Get item state: https://partner.steamgames.com/doc/api/ISteamUGC#EItemState
			EItemState curItemState = (EItemState)SteamUGC.GetItemState(curWorkshopItemID);
			// Each item starts as Ready; only the two download branches below change that before
			// the wait.
			workshopItemDownloadState = WorkshopItemDownloadState.Ready;

			// Download
			if ( (curItemState & EItemState.k_EItemStateDownloading) == (EItemState.k_EItemStateDownloading) )
			{
				// A download already in progress raises DownloadItemResult when it ends, so the
				// loop only waits for that callback.
				workshopItemDownloadState = WorkshopItemDownloadState.Downloading;
			}
			else if ( (curItemState & EItemState.k_EItemStateInstalled) == (EItemState.k_EItemStateInstalled) &&
				(curItemState & EItemState.k_EItemStateNeedsUpdate) == (EItemState.k_EItemStateNeedsUpdate) )
			{
				// Installed but outdated: DownloadItem with high priority starts the update. The
				// wait below lasts until OnDownloadItemResult sets Successful or Failed, and
				// either result lets the item be read from whatever is installed.
				workshopItemDownloadState = WorkshopItemDownloadState.Downloading;
				SteamUGC.DownloadItem(workshopItemIDList[i], true);
			}
			else if ( (curItemState & EItemState.k_EItemStateInstalled) == (EItemState.k_EItemStateInstalled) &&
				(curItemState & EItemState.k_EItemStateNeedsUpdate) != (EItemState.k_EItemStateNeedsUpdate) )
			{
				// Do nothing because installed already
			}
			else if ( (curItemState & EItemState.k_EItemStateInstalled) != (EItemState.k_EItemStateInstalled) &&
				(curItemState & EItemState.k_EItemStateNeedsUpdate) != (EItemState.k_EItemStateNeedsUpdate) )
			{
				// Do nothing because need to subscribe again
			}

			// Wait until download and install are complete
			while ( workshopItemDownloadState == WorkshopItemDownloadState.Downloading )
				yield return null;

			// Get install info
			ulong sizeOnDisk;
			string folderPath;
			// Largest folder path length GetItemInstallInfo may return.
			uint dirlen = 260;
			uint timestamp;
			// The item goes on only if Steam returns install info and its folder holds at least
			// one file.
			if ( SteamUGC.GetItemInstallInfo(curWorkshopItemID, out sizeOnDisk, out folderPath, dirlen, out timestamp) && Directory.GetFiles(folderPath).Length > 0 )
			{

				// Get file
				string[] resultFiles = Directory.GetFiles(folderPath);
				// Only the first file in the item folder is examined.
				string filePath = resultFiles[0];

				// If it's a text file
				if ( Path.GetExtension(filePath) == ".json" )
				{
					// Read language text
					string jsonText = File.ReadAllText(filePath);

					// Add to dictionary
					LanguageDatabase.instance.AddLanguageToDictionary(jsonText);

					// A language file is handled at once on this thread, so it counts as loaded
					// without touching jobCount.
					lock ( locker )
						workshopItemsLoaded++;

					continue;
				}
				else
				{
					lock ( locker )
						jobCount++;

					// The ID string is taken now because curWorkshopItemID is overwritten on the
					// next item; folderPath is already a fresh local each iteration.
					string curItemID = curWorkshopItemID.m_PublishedFileId.ToString();
					ThreadPool.instance.AddJob(() => 
						loadWorkshopItemToDictionary( folderPath, curItemID ));
				}
			}
			else
			{
				// Diagnostics for a failed install-info lookup or an empty item folder. The item is
				// skipped, no job is queued, and it is counted as loaded.
				print(sizeOnDisk);
				print(folderPath);
				print(dirlen);
				Debug.LogError("Failed to install/update workshop item: " + curWorkshopItemID.m_PublishedFileId);
				lock ( locker )
					workshopItemsLoaded++;
				continue;
			}
		}
		// By here each subscribed item has either been queued or counted; the wait below covers
		// only the queued item jobs.
		print("Workshop items found: " + workshopItemsFound);

		// Wait until all the jobs are done
		while ( jobCount > 0 )
			yield return null;
	}

	/// <summary>
	/// Results for IDs other than curWorkshopItemID are ignored, so a download finishing after the
	/// loop has moved on changes nothing.
	/// </summary>
	private void OnDownloadItemResult(DownloadItemResult_t pCallback)
	{
		if ( pCallback.m_nPublishedFileId.m_PublishedFileId == curWorkshopItemID.m_PublishedFileId )
		{
			// Any result other than OK marks Failed, which ends the loop's wait just as Successful
			// does.
			if ( pCallback.m_eResult != EResult.k_EResultOK )
			{
				workshopItemDownloadState = WorkshopItemDownloadState.Failed;
				Debug.LogError("Download Steam Workshop item failed! Result: " + pCallback.m_eResult.ToString());
				return;
			}

			workshopItemDownloadState = WorkshopItemDownloadState.Successful;
		}
	}

	/// <summary>
	/// Runs as a pool job: the import happens outside the lock so several files can parse in
	/// parallel, and only the dictionary write and counter updates are serialized.
	/// </summary>
	private void loadArmorToDictionary( string armatureName, string itemName, string preloadedJsonString = null )
	{
		Armor newArmor = (Armor)ItemCreator.Import(armatureName, itemName, ItemCreator.ItemType.Armor, preloadedJsonString);

		lock ( locker )
		{
			// A null import is not stored but is still counted below, so the coroutine's wait can
			// end.
			if ( newArmor != null )
			{
				try
				{
					// Dictionary.Add throws ArgumentException on a repeated uniqueName; the catch
					// logs it and keeps whichever item reached Add first, which depends on job
					// timing.
					armorDictionary[armatureName].Add(newArmor.uniqueName, newArmor);
				}
				catch ( Exception e )
				{
					Debug.LogError("Failed to load armor! Name: " + newArmor.itemName + ", Unique name: " + newArmor.uniqueName);
					Debug.LogError(e.ToString());
				}
			}

			// Counted on success and failure alike; a skipped decrement would leave the coroutine
			// waiting forever.
			itemsLoaded++;
			jobCount--;
		}
	}

	/// <summary>
	/// Same steps as loadArmorToDictionary, writing into weaponDictionary.
	/// </summary>
	private void loadWeaponToDictionary( string armatureName, string itemName, string preloadedJsonString = null )
	{
		Weapon newWeapon = (Weapon)ItemCreator.Import(armatureName, itemName, ItemCreator.ItemType.Weapon, preloadedJsonString);

		lock ( locker )
		{
			if ( newWeapon != null )
			{
				try
				{
					weaponDictionary[armatureName].Add(newWeapon.uniqueName, newWeapon);
				}
				catch ( Exception e )
				{
					Debug.LogError("Failed to load weapon! Name: " + newWeapon.itemName + ", Unique name: " + newWeapon.uniqueName);
					Debug.LogError(e.ToString());
				}
			}

			itemsLoaded++;
			jobCount--;
		}
	}

	/// <summary>
	/// Sorts the imported item by exact runtime type: an Armor or Weapon is stored under its own
	/// armatureName and uniqueName, while a subclass or any other Item is counted but not stored.
	/// </summary>
	private void loadWorkshopItemToDictionary( string folderPath, string workshopItemID )
	{
		Item newItem = ItemCreator.ImportFromWorkshop(folderPath, workshopItemID);

		lock ( locker )
		{
			if ( newItem != null )
			{
				try
				{
					if ( newItem.GetType() == typeof(Armor) )
					{
						Armor newArmor = (Armor)newItem;
						// armatureName comes from the item itself, so a name with no inner
						// dictionary throws KeyNotFoundException, which the catch logs.
						armorDictionary[newArmor.armatureName].Add(newArmor.uniqueName, newArmor);
					}
					else if ( newItem.GetType() == typeof(Weapon) )
					{
						Weapon newWeapon = (Weapon)newItem;
						weaponDictionary[newWeapon.armatureName].Add(newWeapon.uniqueName, newWeapon);
					}
				}
				catch ( Exception e )
				{
					Debug.LogError("Failed to load workshop item! Name: " + newItem.itemName + ", Unique name: " + newItem.uniqueName);
					Debug.LogError(e.ToString());
				}
			}

			workshopItemsLoaded++;
			jobCount--;
		}
	}

	/// <summary>
	/// Follows loadAllItemsToDictionary over ItemProjects instead of Items: the same two passes,
	/// inner dictionaries made in pass 0 and the shared jobCount wait.
	/// </summary>
	public IEnumerator loadAllItemProjectsToDictionary()
	{

		armorProjectDictionary = new Dictionary<string, Dictionary<string, ArmorProject>>();
		weaponProjectDictionary = new Dictionary<string, Dictionary<string, WeaponProject>>();
		ItemCreator.Armature[] armatureValues = (ItemCreator.Armature[])Enum.GetValues(typeof(ItemCreator.Armature));
		ItemCreator.ItemType[] itemTypeValues = (ItemCreator.ItemType[])Enum.GetValues(typeof(ItemCreator.ItemType));

		for ( int resourceLoad = 0; resourceLoad < 2; resourceLoad++ )
		{
			for ( int armatureCounter = 0; armatureCounter < armatureValues.Length; armatureCounter++ )
			{
				for ( int itemTypeCounter = 0; itemTypeCounter < itemTypeValues.Length; itemTypeCounter++ )
				{
					if ( resourceLoad == 0 )
					{
						// Armors
						if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Armor )
						{
							// Initialize
							armorProjectDictionary.Add(armatureValues[armatureCounter].ToString(), new Dictionary<string, ArmorProject>());

							// Get files in directory
							UnityEngine.Object[] textAssets = Resources.LoadAll("ItemProjects/" + armatureValues[armatureCounter].ToString() + "/" + itemTypeValues[itemTypeCounter], typeof(TextAsset));
							itemProjectsFound += textAssets.Length;

							// Load each item
							for ( int itemCounter = 0; itemCounter < textAssets.Length; itemCounter++ )
							{
								TextAsset textAsset = (TextAsset)textAssets[itemCounter];
								string curFileName = textAsset.name;
								string curJson = textAsset.text;
								string curArmature = armatureValues[armatureCounter].ToString();

								lock ( locker )
									jobCount++;

								ThreadPool.instance.AddJob(() => 
									loadArmorProjectToDictionary( curArmature, curFileName, curJson ));
							}
						}
						// Weapons
						else if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Weapon )
						{

							// Initialize
							weaponProjectDictionary.Add(armatureValues[armatureCounter].ToString(), new Dictionary<string, WeaponProject>());

							// Get files in directory
							UnityEngine.Object[] textAssets = Resources.LoadAll("ItemProjects/" + armatureValues[armatureCounter].ToString() + "/" + itemTypeValues[itemTypeCounter], typeof(TextAsset));
							itemProjectsFound += textAssets.Length;

							// Load each item
							for ( int itemCounter = 0; itemCounter < textAssets.Length; itemCounter++ )
							{
								TextAsset textAsset = (TextAsset)textAssets[itemCounter];
								string curFileName = textAsset.name;
								string curJson = textAsset.text;
								string curArmature = armatureValues[armatureCounter].ToString();

								lock ( locker )
									jobCount++;

								ThreadPool.instance.AddJob(() => 
									loadWeaponProjectToDictionary( curArmature, curFileName, curJson ));
							}
						}
					}
					else
					{
						// Get item names
						string[] items = ItemCreator.GetItemProjectFileNames(armatureValues[armatureCounter], itemTypeValues[itemTypeCounter]);
						// Pass 1 names come from GetItemProjectFileNames, which takes no
						// resourcePath flag.
						itemProjectsFound += items.Length;

						// Load each item
						for ( int itemCounter = 0; itemCounter < items.Length; itemCounter++ )
						{
							if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Armor )
							{
								lock ( locker )
									jobCount++;

								string curArmature = armatureValues[armatureCounter].ToString();
								string curFileName = items[itemCounter];

								ThreadPool.instance.AddJob(() => 
									loadArmorProjectToDictionary( curArmature, curFileName ));
							}
							else if ( itemTypeValues[itemTypeCounter] == ItemCreator.ItemType.Weapon )
							{
								lock ( locker )
									jobCount++;

								string curArmature = armatureValues[armatureCounter].ToString();
								string curFileName = items[itemCounter];

								ThreadPool.instance.AddJob(() => 
									loadWeaponProjectToDictionary( curArmature, curFileName ));
							}
						}
					}
				}
			}
		}


		// Printed before the queued project jobs finish.
		print("Item projects found: " + itemProjectsFound);

		// Wait until all the jobs are done
		while ( jobCount > 0 )
			yield return null;
	}

	/// <summary>
	/// Same lock-and-count steps as loadArmorToDictionary, using ImportItemProject and counting
	/// into itemProjectsLoaded.
	/// </summary>
	private void loadArmorProjectToDictionary( string armatureName, string itemProjectName, string preloadedJsonString = null )
	{
		ArmorProject newArmorProject = (ArmorProject)ItemCreator.ImportItemProject(armatureName, itemProjectName, ItemCreator.ItemType.Armor, preloadedJsonString);

		lock ( locker )
		{
			if ( newArmorProject != null )
			{
				try
				{
					armorProjectDictionary[armatureName].Add(newArmorProject.uniqueName, newArmorProject);
				}
				catch ( Exception e )
				{
					Debug.LogError("Failed to load armor project! Name: " + newArmorProject.itemName + ", Unique name: " + newArmorProject.uniqueName);
					Debug.LogError(e.ToString());
				}
			}

			itemProjectsLoaded++;
			jobCount--;
		}
	}

	/// <summary>
	/// Same as loadArmorProjectToDictionary, writing into weaponProjectDictionary.
	/// </summary>
	private void loadWeaponProjectToDictionary( string armatureName, string itemProjectName, string preloadedJsonString = null )
	{
		WeaponProject newWeaponProject = (WeaponProject)ItemCreator.ImportItemProject(armatureName, itemProjectName, ItemCreator.ItemType.Weapon, preloadedJsonString);

		lock ( locker )
		{
			if ( newWeaponProject != null )
			{
				try
				{
					weaponProjectDictionary[armatureName].Add(newWeaponProject.uniqueName, newWeaponProject);
				}
				catch ( Exception e )
				{
					Debug.LogError("Failed to load weapon project! Name: " + newWeaponProject.itemName + ", Unique name: " + newWeaponProject.uniqueName);
					Debug.LogError(e.ToString());
				}
			}

			itemProjectsLoaded++;
			jobCount--;
		}
	}

	/// <summary>
	/// Guards jobCount, the loaded counters and every dictionary write made by jobs; since one lock
	/// covers them all, writes to different dictionaries also wait on each other.
	/// </summary>
	private object locker = new object();

	/// <summary>
	/// Puts a Loadouts folder beside the parent of Application.dataPath and makes sure it and its
	/// Human and Dragon subfolders exist; CreateDirectory does nothing for folders already present.
	/// </summary>
	public static void InitializeLoadoutDirectory()
	{
		loadoutDirectory = Application.dataPath + "/../Loadouts/";
		Directory.CreateDirectory(loadoutDirectory);
		Directory.CreateDirectory(loadoutDirectory + "Human/");
		Directory.CreateDirectory(loadoutDirectory + "Dragon/");
	}

	/// <summary>
	/// Collects .fh2l files from each direct subfolder of loadoutDirectory, so every result has its
	/// armature folder as parent; files placed directly in loadoutDirectory are not returned.
	/// </summary>
	public static string[] GetLoadoutFileNames()
	{
		if ( loadoutDirectory == null )
			InitializeLoadoutDirectory();

		string[] armatureFolders = Directory.GetDirectories(loadoutDirectory);
		List<string> results = new List<string>();

		for ( int i = 0; i < armatureFolders.Length; i++ )
		{
			results.AddRange(Directory.GetFiles(
				armatureFolders[i] + "/",
				"*.fh2l"));
		}

		return results.ToArray();
	}

	public IEnumerator loadAllLoadoutsToDictionary()
	{
		// Rebuilt on each call, dropping loadouts from any earlier load.
		loadoutDictionary = new Dictionary<string, Dictionary<string, Loadout>>();

		// Initalize dictionary
		string[] armatureValues = Enum.GetNames(typeof(ItemCreator.Armature));
		// Inner dictionaries exist only for armature enum names, so a loadout in a folder with any
		// other name throws on lookup in its job, which is logged.
		for ( int i = 0; i < armatureValues.Length; i++ )
		{
			loadoutDictionary.Add(armatureValues[i], new Dictionary<string, Loadout>());
		}

		// Get loadout file names
		string[] loadoutNames = GetLoadoutFileNames();
		loadoutsFound = loadoutNames.Length;
		print("Loadouts found: " + loadoutsFound);

		// Load each loadout after splitting file path into separate strings
		for ( int i = 0; i < loadoutNames.Length; i++ )
		{
			// Assumes '/' separators. For ".../Loadouts/Human/Knight.fh2l", armatureName is
			// "Human", loadoutName is "Knight" and extension is "fh2l".
			string[] pathParts = loadoutNames[i].Split('/');
			string armatureName = pathParts[pathParts.Length - 2];

			string loadoutName = Path.GetFileNameWithoutExtension(loadoutNames[i]);
			// Substring(1) drops the leading dot, turning ".fh2l" into "fh2l".
			string extension = Path.GetExtension(loadoutNames[i]).Substring(1);

			// One job per file found, with no armature-by-type passes as in the item loaders.
			lock ( locker )
				jobCount++;

			ThreadPool.instance.AddJob(() => 
				loadLoadoutToDictionary( armatureName, loadoutName, extension ));
		}

		// Wait until all the jobs are done
		while ( jobCount > 0 )
			yield return null;
	}

	/// <summary>
	/// Same lock-and-count steps as the item jobs; a loadout that fails to import is still counted,
	/// so the coroutine's wait can finish.
	/// </summary>
	private void loadLoadoutToDictionary( string armatureName, string loadoutName, string extension )
	{
		// Import loadout
		Loadout loadoutTemp = ItemCreator.ImportLoadout(armatureName, loadoutName, extension);
			
		// Add to loadout dictionary
		lock ( locker )
		{
			if ( loadoutTemp != null )
			{
				try
				{
					loadoutDictionary[armatureName].Add(loadoutName, loadoutTemp);
				}
				catch ( Exception e )
				{
					Debug.LogError("Failed to load loadout! Name: " + loadoutName);
					Debug.LogError(e.ToString());
				}
			}

			loadoutsLoaded++;
			jobCount--;
		}
	}

	/// <summary>
	/// Ready means no wait and Downloading holds the workshop loop; Successful and Failed both
	/// release it, and the loop does not check which one was set.
	/// </summary>
	enum WorkshopItemDownloadState
	{
		Ready,
		Downloading,
		Successful,
		Failed
	}
}
