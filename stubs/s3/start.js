// Stand-in for the installer's S3 bucket: s3rver (npm) on 127.0.0.1 over a folder, with the bucket that
// BucketStatusService names and the access key pair its configuration carries.
// node start.js --port 4568 --directory ./s3-data [--bucket NAME --access-key KEY --secret-key SECRET]
'use strict';
const S3rver = require('s3rver');
const AWSAccount = require('s3rver/lib/models/account');

const args = process.argv.slice(2);
const option = (name, fallback) => {
  const index = args.indexOf('--' + name);
  return index >= 0 ? args[index + 1] : fallback;
};

AWSAccount.DUMMY_ACCOUNT.createKeyPair(
  option('access-key', 'YOUR_AWS_ACCESS_KEY'),
  option('secret-key', 'YOUR_AWS_SECRET_KEY'),
);

new S3rver({
  address: '127.0.0.1',
  port: Number(option('port', 4568)),
  directory: option('directory', './s3-data'),
  silent: true,
  configureBuckets: [{ name: option('bucket', 'jurojin-productive') }],
})
  .run()
  .then(({ address, port }) => console.log(`S3 stand-in listening on http://${address}:${port}`))
  .catch(error => {
    console.error(error);
    process.exit(1);
  });
