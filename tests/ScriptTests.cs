/*
 * Tests single behaviour scripts and pure helpers with no city around them. A script test builds a
 * GameObject while it is inactive and wires up its fields. It then activates the object and drives
 * it with Engine.Step frames of 1/60 s. Engine.Clear resets shared engine state first, and
 * Input.SetKey and SetMouseButton supply the input the scripts read. The MaterialFactory,
 * PermutationHelper and Bezier helpers are called directly, without any frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs whose scripts need no city: each built on its own object and run in frames.
/// </summary>
public class ScriptTests
{
    /// <summary>
    /// Components are added to an object that is still inactive, so their fields can be set before
    /// SetActive(true) makes Unity run their start-up code.
    /// </summary>
    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// The material name is "PostFX - " plus the text after the last slash, so "Hidden/Post
    /// FX/Blur" gives "Blur" and "Plain" is kept whole. An empty shader name throws.
    /// </summary>
    [Fact]
    public void MaterialFactoryCachesOneMaterialPerShaderUntilDisposed()
    {
        var factory = new MaterialFactory();
        var blur = factory.Get("Hidden/Post FX/Blur");
        Assert.Equal("PostFX - Blur", blur.name);
        Assert.Equal(HideFlags.DontSave, blur.hideFlags);
        Assert.Same(blur, factory.Get("Hidden/Post FX/Blur"));
        Assert.Equal("PostFX - Plain", factory.Get("Plain").name);
        Assert.Throws<ArgumentException>(() => factory.Get(""));

        factory.Dispose();
        // This uses Unity's overloaded ==, which reports a destroyed object as null even though
        // the C# reference still exists. The check shows that Dispose destroyed the cached
        // material and that Get builds a new one afterwards.
        Assert.True(blur == null);
        var again = factory.Get("Hidden/Post FX/Blur");
        Assert.NotSame(blur, again);
        Assert.True(again != null);
    }

    /// <summary>
    /// The acceleration is 20 per second, and the spin shows up as negative x angular velocity.
    /// With these numbers, -10 gives a motion amount of 0.1, and -100 hits the 0.25 cap.
    /// </summary>
    [Fact]
    public void UpArrowSpinsTheWheelAndSetsItsClampedMotionAmount()
    {
        Engine.Clear();
        var wheel = Inactive("Wheel");
        wheel.AddComponent<Rigidbody>();
        var controller = wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 20;
        controller.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();
        controller.motionVectorRenderer.material = new Material(Shader.Find("Wheel"));
        wheel.SetActive(true);
        int motion = Shader.PropertyToID("_MotionAmount");

        Input.SetKey(KeyCode.UpArrow, true);
        for (int i = 0; i < 30; i++)
            Engine.Step(1f / 60f);
        // 30 frames × 1/60 s = 0.5 s, and 20 × 0.5 = 10.
        Assert.Equal(-10, wheel.GetComponent<Rigidbody>().angularVelocity.x, 3);
        Assert.Equal(0.1f, controller.motionVectorRenderer.material.GetFloat(motion), 3);
        // After 630 frames, or 10.5 s, unlimited spin would reach 210, so the expected -100 shows
        // a limit on angular speed.
        for (int i = 0; i < 600; i++)
            Engine.Step(1f / 60f);
        Assert.Equal(-100, wheel.GetComponent<Rigidbody>().angularVelocity.x, 3);
        Assert.Equal(0.25f, controller.motionVectorRenderer.material.GetFloat(motion));

        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.DownArrow, true);
        // Twenty seconds on the down arrow reverse the spin through zero to the negative cap of
        // the motion amount.
        for (int i = 0; i < 1200; i++)
            Engine.Step(1f / 60f);
        Assert.Equal(-0.25f, controller.motionVectorRenderer.material.GetFloat(motion));
    }

    [Fact]
    public void NpcColoursItsFourMaterialSlots()
    {
        Engine.Clear();
        var go = Inactive("Npc");
        var npc = go.AddComponent<Npc>();
        npc.ManRenderer = go.AddComponent<MeshRenderer>();
        // Four separate materials let each slot's colour be checked on its own. The expected order
        // is pants, skin, shirt, shoes.
        npc.ManRenderer.materials = Enumerable.Range(0, 4).Select(i => new Material(Shader.Find("Man"))).ToArray();
        npc.PantsColor = Color.red;
        npc.SkinColor = new Color(0.9f, 0.7f, 0.6f);
        npc.ShirtColor = Color.green;
        npc.ShoesColor = Color.cyan;
        go.SetActive(true);
        Engine.Step(1f / 60f);
        Assert.Equal(new[] { Color.red, npc.SkinColor, Color.green, Color.cyan }, npc.ManRenderer.materials.Select(m => m.color));
    }

    [Fact]
    public void ShadowTextCopiesItsParentTheSameFrame()
    {
        Engine.Clear();
        var parent = Inactive("Text").AddComponent<Text>();
        var shadow = new GameObject("Shadow");
        // The shadow object stays inactive in the hierarchy until its parent is activated. The
        // parent's text is set after activation, so the copy must happen during the frame update.
        shadow.transform.SetParent(parent.transform);
        var shadowText = shadow.AddComponent<Text>();
        shadow.AddComponent<CopyParentText>();
        parent.gameObject.SetActive(true);
        parent.text = "Race: first race";
        Engine.Step(1f / 60f);
        Assert.Equal("Race: first race", shadowText.text);
    }

    [Fact]
    public void CursorIsLockedAtStartFreedByEscapeAndLockedByAClick()
    {
        Engine.Clear();
        var go = Inactive("Mouse");
        go.AddComponent<LockMouse>();
        go.SetActive(true);
        Engine.Step(1f / 60f);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // Escape is held for two frames but toggles the lock only once, so the script acts on the
        // press and not on the held key.
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step(1f / 60f);
        Engine.Step(1f / 60f);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Input.SetKey(KeyCode.Escape, false);
        Engine.Step(1f / 60f);
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step(1f / 60f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Input.SetKey(KeyCode.Escape, false);
        Engine.Step(1f / 60f);
        // This press unlocks the cursor again, so the left click on the next frame is what
        // restores the lock.
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step(1f / 60f);
        Input.SetMouseButton(0, true);
        Engine.Step(1f / 60f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void TargetPointPulsesWideAndFlat()
    {
        Engine.Clear();
        var go = Inactive("Target");
        var target = go.AddComponent<TargetPoint>();
        target.WorldTransform = new GameObject("Ring").transform;
        target.WorldTransform.SetParent(go.transform);
        go.SetActive(true);
        var sizes = new List<Vector3>();
        // 130 frames are about 2.17 s. Across them y stays at 0.7 while x peaks at 2.2 and z dips
        // to 1.8.
        for (int i = 0; i < 130; i++)
        {
            Engine.Step(1f / 60f);
            sizes.Add(target.WorldTransform.localScale);
        }
        Assert.All(sizes, s => Assert.Equal(0.7f, s.y, 4));
        Assert.Equal(2.2f, sizes.Max(s => s.x), 2);
        Assert.Equal(1.8f, sizes.Min(s => s.z), 2);
    }

    [Fact]
    public void PermuteGivesEveryOrderAndNothingForNull()
    {
        // Distinct input comes out in lexicographic order.
        var orders = PermutationHelper.Permute(new[] { 1, 2, 3 }).Select(p => string.Concat(p)).ToList();
        Assert.Equal(new[] { "123", "132", "213", "231", "312", "321" }, orders);
        // Equal values are not merged: four items give 4! = 24 orders.
        Assert.Equal(24, PermutationHelper.Permute(new[] { 5, 5, 6, 7 }).Count());
        Assert.Empty(PermutationHelper.Permute<int>(null));
        // Null yields no permutations, while an empty array yields exactly one empty permutation.
        Assert.Empty(Assert.Single(PermutationHelper.Permute(new int[0])));
    }

    [Fact]
    public void BezierMapWalksTheCurveByDistance()
    {
        Vector3 p0 = Vector3.zero, p1 = new Vector3(0, 0, 10), p2 = new Vector3(0, 0, 20), p3 = new Vector3(0, 0, 30);
        Assert.Equal(p0, Bezier.Cubic(p0, p1, p2, p3, 0));
        Assert.Equal(p3, Bezier.Cubic(p0, p1, p2, p3, 1));
        Assert.Equal(30, Bezier.CubicLength(p0, p1, p2, p3), 0);
        // (2,0,0) gives the unit vector (0,0,-1), a quarter turn in the xz plane.
        Assert.Equal(new Vector3(0, 0, -1), Bezier.PerpendicularDirection(new Vector3(2, 0, 0)));

        var map = new BezierMap();
        map.Init(p0, p1, p2, p3);
        Assert.Equal(30, map.TotalLength, 3);
        // BezierMap moves by distance along the curve, not by t, so 12.3 forward lands at z =
        // 12.3.
        map.MoveForward(12.3f);
        Assert.Equal(12.3f, map.CurrentPos().z, 3);
        Assert.Equal(1, map.CurrentDir().normalized.z, 3);

        Vector3 last = map.CurrentPos();
        // last is taken before each step, so it holds the position just before the step that
        // passes the end. That step can overshoot the 30 total by at most 0.5.
        while (!map.ReachedEnd)
        {
            last = map.CurrentPos();
            map.MoveForward(0.5f);
        }
        Assert.InRange(map.DistanceTravelled, 30, 30.5f);
        Assert.InRange(last.z, 29.5f, 30);
        Assert.Equal(0, last.x);
    }
}
