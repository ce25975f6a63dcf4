import java.io.ByteArrayInputStream;
import java.io.ByteArrayOutputStream;
import java.io.FileInputStream;
import java.io.FileOutputStream;
import java.io.InputStream;
import java.util.jar.JarEntry;
import java.util.jar.JarOutputStream;
import java.util.jar.Pack200;
import org.tukaani.xz.XZInputStream;

/**
 * Unpacks a library's .pack.xz: XZ, then pack200, ending in a block of checksum lines, its
 * length as 4 little-endian bytes and "SIGN". The block is stored in the jar as checksums.sha1.
 * Arguments: the .pack.xz file and the jar to write.
 */
public class Main {
    public static void main(String[] args) throws Exception {
        ByteArrayOutputStream unpacked = new ByteArrayOutputStream();
        try (InputStream in = new XZInputStream(new FileInputStream(args[0]))) {
            byte[] buffer = new byte[8192];
            int read;
            while ((read = in.read(buffer)) != -1) {
                unpacked.write(buffer, 0, read);
            }
        }
        byte[] data = unpacked.toByteArray();
        int end = data.length;
        if (!new String(data, end - 4, 4, "US-ASCII").equals("SIGN")) {
            throw new IllegalArgumentException("No SIGN at the end of " + args[0]);
        }
        int length = (data[end - 8] & 0xFF) | (data[end - 7] & 0xFF) << 8 | (data[end - 6] & 0xFF) << 16 | (data[end - 5] & 0xFF) << 24;
        int packLength = end - 8 - length;
        try (JarOutputStream jar = new JarOutputStream(new FileOutputStream(args[1]))) {
            Pack200.newUnpacker().unpack(new ByteArrayInputStream(data, 0, packLength), jar);
            jar.putNextEntry(new JarEntry("checksums.sha1"));
            jar.write(data, packLength, length);
            jar.closeEntry();
        }
    }
}
