/*
 * Drives the account API from a test screen. Start prefills the input fields and wires the log-in,
 * check-name and sign-up buttons, and the public methods fetch, save or dump player data. Each
 * request hands this component to the resource call together with a success callback and a failure
 * callback, and results land in the status text or the console. Sign-up chains a log-in on
 * success, so the status reads "Signed up success!" only after both requests succeed.
 */
using PRISAREN.API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerLoginTest : MonoBehaviour
{
	public TMP_InputField emailField;
	public TMP_InputField usernameField;
	public TMP_InputField passwordField;
	public Button logInButton;
	public Button signUpButton;
	public Button checkNameButton;
	public Text checkNameText;
	public TMP_Text logStatusText;

	// Start is called before the first frame update
	void Start()
	{
		// Test credentials are prefilled so the buttons work without typing.
		this.emailField.text = "tester@example.com";
		this.usernameField.text = "tester";
		this.passwordField.text = "testpass01";

		// The fields are read at click time, so edits made after Start are used.
		this.logInButton.onClick.AddListener(() =>
		{
			SessionResource.Login(this.emailField.text, this.passwordField.text, this, () =>
			{
				this.logStatusText.text = "Logged in";
			}, (err) =>
			{
				this.logStatusText.text = "Failed to log in. err=" + err.message;
			});
		});

		this.checkNameButton.onClick.AddListener(this.CheckUsername);

		this.signUpButton.onClick.AddListener(() =>
		{
			PlayerResource.Signup(this.emailField.text, this.usernameField.text, this.passwordField.text, this, () =>
			{
				// Logs in with the same email and password right after sign-up reports success; a
				// failure here shows the sign-up went through but the log-in did not.
				SessionResource.Login(this.emailField.text, this.passwordField.text, this, () =>
				{
					this.logStatusText.text = "Signed up success!";
				}, (err) =>
				{
					this.logStatusText.text = "Failed to sign up (Couldn't fetch player). err=" + err.message;
				});
			}, (err) =>
			{
				this.logStatusText.text = "Failed to sign up. err=" + err.message;
			});
		});
	}

	/// <summary>
	/// Fetches the current player and shows only its coin count.
	/// </summary>
	public void Fetch()
	{
		PlayerResource.Fetch(this, (player) =>
		{
			this.logStatusText.text = "you have " + player.coins + " coins";
		}, (err) =>
		{
			this.logStatusText.text = "Failed to fetch. err= " + err.message;
		});
	}

	public void CheckUsername()
	{
		// Builds a throwaway PlayerResource that carries only the typed username, with placeholder
		// values for every other field, just to call ValidateUsername on it.
		PlayerResource player = new PlayerResource(string.Empty, this.usernameField.text, 0, "0", "0", "0", string.Empty, 1, 0, 0, 0, 0, 0, false);

		// Shows the raw error code rather than the message; that code is what APIError.type
		// matches on.
		player.ValidateUsername(this, () => this.checkNameText.text = "Available", (err) => this.checkNameText.text = "Not available. err=" + err.error);
	}

	public void SaveEcon()
	{
		PlayerResource resource = new PlayerResource(this.emailField.text, this.usernameField.text, 7, "700", "1000", "10000", "stone", 1, 0, 0, 0, 0, 0, false);

		// Adds three districts and three upgrades with types "0", "1" and "2"; the second
		// DistrictResource argument steps by 100, giving 0, 100 and 200.
		for (int i = 0; i < 3; i++)
		{
			resource.districts.Add(new DistrictResource(i.ToString(), i * 100, 100, false));
			resource.upgrades.Add(new UpgradeResource(i.ToString()));
		}

		resource.Save(this, () =>
		{
			this.logStatusText.text = "Success!";
		}, (err) =>
		{
			this.logStatusText.text = "Failed to fetch. err= " + err.message;
		});
	}

	public void TestEcon()
	{
		PlayerResource.Fetch(this, (player) =>
		{
			this.logStatusText.text = "Success!";

			Debug.Log("coins: " + player.coins);
			Debug.Log("gems: " + player.gems);
			Debug.Log("science: " + player.science);
			Debug.Log("lifetimeCoins: " + player.lifetimeCoins);
			Debug.Log("era: " + player.era);

			Debug.Log("XXXXXXXXXXXXXXXXXXXXX----districts:");
			// Each list may be null in the fetched data, so every section is guarded and prints
			// only its heading when the list is absent.
			if (player.districts != null)
			{
				foreach (var district in player.districts)
				{
					Debug.Log("type: " + district.type);
					Debug.Log("workers: " + district.workers);
					Debug.Log("lastLoopDate: " + district.lastLoopDate);
					Debug.Log("automated: " + district.automated);
				}
			}


			Debug.Log("XXXXXXXXXXXXXXXXXXXXX---- upgrades:");
			if (player.upgrades != null)
			{
				foreach (var upgrade in player.upgrades)
				{
					Debug.Log("type: " + upgrade.type);
				}
			}


			Debug.Log("XXXXXXXXXXXXXXXXXXXXX----tutorialFlags:");
			if (player.tutorialFlags != null)
			{
				foreach (var flag in player.tutorialFlags)
				{
					Debug.Log("type: " + flag.type);
				}
			}

			Debug.Log("XXXXXXXXXXXXXXXXXXXXX----player hexes:");
			if (player.playerHexes != null)
			{
				foreach (var playerHex in player.playerHexes)
				{
					Debug.Log("x" + playerHex.x);
					Debug.Log("y" + playerHex.y);
					Debug.Log("buildingType" + playerHex.buildingType);
					Debug.Log("districtType" + playerHex.districtType);
					Debug.Log("capturePoints" + playerHex.capturePoints);
				}
			}

		}, (err) =>
		{
			this.logStatusText.text = "Failed to fetch. err= " + err.message;
		});
	}
}
