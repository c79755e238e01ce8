/*
 * Holds named experiment values with built-in defaults in a lazily built static list. Fetch and
 * SetAdapter both create the list on first use. SetAdapter hands every default to the adapter,
 * after which each getter asks the adapter by key instead of returning the stored default.
 */
using System.Collections.Generic;
using System.Linq;

public class ABTest
{
	public const string RUN_TUTORIAL_PROMPT = "run_tutorial_prompt";
	public const string FIRST_GEM_REWARD = "first_gem_reward";
	public const string FIRST_ERA_COINS_REQUIRED = "first_era_coins_required";
	public const string HEX_EXPLANATION = "hex_explanation";
	public const string HUNTERS_COPY = "hunters_copy";
	public const string TRAP_MENTION = "trap_mention";
	public const string CASTLES_MENTION = "castles_mention";
	public const string ARROW_SHAPE = "arrow_shape";

	public string key { get; private set; }

	public object defaultValue { get; private set; }

	public ABTest(string key, object defaultValue)
	{
		this.key = key;
		this.defaultValue = defaultValue;
	}

	private static List<ABTest> tests;

	public static ABTest Fetch(string key)
	{
		if (tests == null)
		{
			GenerateTests();
		}

		// Linear search; an unknown key makes First throw InvalidOperationException rather than
		// return null.
		return tests.First(test => test.key == key);
	}

	private static void GenerateTests()
	{
		tests = new List<ABTest>();

		tests.Add(new ABTest(RUN_TUTORIAL_PROMPT, "Great! Whenever you are ready, press the Start button and go for a walk to earn lots of coins..."));
		tests.Add(new ABTest(FIRST_GEM_REWARD, 50));
		tests.Add(new ABTest(FIRST_ERA_COINS_REQUIRED, 100));
		tests.Add(new ABTest(HEX_EXPLANATION, "Our world is made up of hexagonal tiles called \"hexes\". Let's choose a hex to settle in."));
		tests.Add(new ABTest(HUNTERS_COPY, "Hunters (and all other workers) cost coins to hire, but earn you much more back when you go for a run."));
		tests.Add(new ABTest(TRAP_MENTION, 1));
		tests.Add(new ABTest(CASTLES_MENTION, 1));
		tests.Add(new ABTest(ARROW_SHAPE, 1));
	}

	private static IABTestAdapter adapter;

	public static void SetAdapter(IABTestAdapter adapterInterface)
	{
		adapter = adapterInterface;
		if (tests == null)
		{
			GenerateTests();
		}

		// The adapter always receives the complete default list, which is why the list is built
		// first.
		adapter.SetDefaults(tests);
	}

	public string GetString()
	{
		// Until SetAdapter is called, each getter falls back to the stored default.
		if (adapter == null)
		{
			return (string)defaultValue;
		}

		return adapter.GetString(key);
	}

	public float GetFloat()
	{
		if (adapter == null)
		{
			// These casts unbox, so the stored default must be exactly the requested type; the
			// numeric defaults above are boxed ints, which only GetInt can read without
			// InvalidCastException.
			return (float)defaultValue;
		}
		
		return adapter.GetFloat(key);
	}

	public bool GetBool()
	{
		if (adapter == null)
		{
			return (bool)defaultValue;
		}

		return adapter.GetBool(key);
	}

	public int GetInt()
	{
		if (adapter == null)
		{
			return (int)defaultValue;
		}

		return adapter.GetInt(key);
	}
}
