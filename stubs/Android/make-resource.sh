#!/bin/sh
# Makes the app's resource ids (004_bravarex/Resources/Resource.Designer.cs) from its Resources/ with aapt:
# the files are copied with lower-case names (as aapt wants), aapt writes R.java, and sed turns it into the
# C# class _Microsoft.Android.Resource.Designer.ResourceConstant with the files' own names.
# Needs Debian's aapt and android-framework-res. Usage: sh stubs/Android/make-resource.sh [resources folder]
set -e
res=${1:-$(dirname "$0")/../../004_bravarex/Resources}
tmp=$(mktemp -d)
names=""
for f in "$res"/*/*.xml; do
  dir=$(basename "$(dirname "$f")"); name=$(basename "$f" .xml); lower=$(echo "$name" | tr 'A-Z' 'a-z')
  mkdir -p "$tmp/res/$dir"; cp "$f" "$tmp/res/$dir/$lower.xml"
  [ "$name" = "$lower" ] || names="$names -e s/\\b$lower=/$name=/"
done
printf '<manifest xmlns:android="http://schemas.android.com/apk/res/android" package="bravarex"/>' > "$tmp/AndroidManifest.xml"
aapt package -f -m -J "$tmp" -M "$tmp/AndroidManifest.xml" -S "$tmp/res" -I /usr/share/android-framework-res/framework-res.apk
echo "// The app's resource ids, made from Resources/ by stubs/Android/make-resource.sh (aapt); do not edit." > "$res/Resource.Designer.cs"
sed -e '1,/\*\//d' -e '/\/\*\*/,/\*\//d' -e '/^$/d' -e 's/^package bravarex;/namespace _Microsoft.Android.Resource.Designer\n{/' \
    -e 's/public final class R {/public class ResourceConstant {/' \
    -e 's/public static final int/public const int/' \
    -e 's/final class anim /final class Animation /; s/final class attr /final class Attribute /; s/final class dimen /final class Dimension /' \
    -e 's/public static final class \([a-z]\)\([a-z]*\) /public static class \u\1\2 /' -e 's/static final class/static class/' $names \
    "$tmp/bravarex/R.java" >> "$res/Resource.Designer.cs"
echo '}' >> "$res/Resource.Designer.cs"
rm -r "$tmp"
